/*
 * Runs one plugin reload against each checked server, one server at a time. It can also send a
 * chat or broadcast message before and after each reload. Plugins marked NotSupported are left out
 * of the combo box and counted in a warning. Each server gets a result row that starts as pending
 * and is filled in when that server's notify-reload-notify sequence finishes. Controls stay
 * disabled, and a flag blocks repeat clicks, until the whole loop ends.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using Wpf.Ui.Controls;

namespace ConfigSync.Rcon;

/// <summary>
/// Dialog that pushes a plugin reload (and optionally surrounding notifications)
/// to several servers at once. Only plugins whose <see cref="PluginReloadMethodType"/>
/// is not <see cref="PluginReloadMethodType.NotSupported"/> are offered.
/// </summary>
internal partial class ReloadPluginDialog : FluentWindow
{
    /// <summary>
    /// All plugins passed in, including hidden ones; used only to count how many were hidden.
    /// </summary>
    private readonly int _totalPluginCount;
    /// <summary>
    /// Guards against a second Run starting while the awaited loop of a first run is still going.
    /// </summary>
    private bool _isRunning;

    public ReloadPluginDialog(
        IEnumerable<MainWindow.ConfigSyncViewModel.ServerItem> servers,
        IEnumerable<PluginDefinitionItem> plugins)
    {
        InitializeComponent();

        Servers = new ObservableCollection<ServerSelectionItem>(
            servers.Select(s => new ServerSelectionItem(s)));
        // The window is its own DataContext, so the XAML binds to Servers and Results.
        DataContext = this;

        var allPlugins = plugins.ToList();
        _totalPluginCount = allPlugins.Count;
        // Plugins with method NotSupported are filtered out here, and the service also rejects them.
        var listedPlugins = allPlugins
            .Where(p => p.ReloadMethod != PluginReloadMethodType.NotSupported)
            .ToList();
        foreach (var plugin in listedPlugins)
        {
            PluginCombo.Items.Add(plugin);
        }

        // For example, 5 plugins with 2 marked NotSupported leaves 3 listed and a warning about 2.
        var hiddenCount = _totalPluginCount - listedPlugins.Count;
        WarningText.Text = hiddenCount > 0
            ? $"{hiddenCount} plugin(s) are marked as not supporting a live reload and are hidden here. Configure a reload method via \"Reload command...\" in the Plugins panel."
            : string.Empty;

        if (PluginCombo.Items.Count > 0)
        {
            // Selecting the first item raises SelectionChanged, which fills in the method
            // description.
            PluginCombo.SelectedIndex = 0;
        }
        else
        {
            // With nothing to reload, Run stays disabled and the description area explains why.
            RunButton.IsEnabled = false;
            MethodDescriptionText.Text = "No plugins with a configured reload method are available. Configure one first via \"Reload command...\" in the Plugins panel.";
        }
    }

    public ObservableCollection<ServerSelectionItem> Servers { get; }

    public ObservableCollection<ReloadResultItem> Results { get; } = [];

    private void PluginCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (PluginCombo.SelectedItem is not PluginDefinitionItem plugin)
        {
            MethodDescriptionText.Text = string.Empty;
            return;
        }

        // Shows the same command choice that ReloadPluginAsync makes, including the
        // "<name>.Reload" fallback for a blank custom command.
        MethodDescriptionText.Text = plugin.ReloadMethod switch
        {
            PluginReloadMethodType.UnloadLoad => $"Reloads via \"plugins.unload {plugin.Name}\" followed by \"plugins.load {plugin.Name}\".",
            PluginReloadMethodType.CustomCommand => string.IsNullOrWhiteSpace(plugin.ReloadCustomCommand)
                ? $"Reloads via \"{plugin.Name}.Reload\"."
                : $"Reloads via \"{plugin.ReloadCustomCommand}\".",
            _ => string.Empty,
        };
    }

    private async void Run_Click(object sender, RoutedEventArgs e)
    {
        if (_isRunning)
        {
            return;
        }
        if (PluginCombo.SelectedItem is not PluginDefinitionItem plugin)
        {
            await ShowMessageAsync("Select a plugin to reload.", "No plugin selected");
            return;
        }

        // Servers are handled in list order, and each one waits for the previous one to finish.
        var selectedServers = Servers.Where(s => s.IsChecked).ToList();
        if (selectedServers.Count == 0)
        {
            await ShowMessageAsync("Check at least one server.", "No servers selected");
            return;
        }

        _isRunning = true;
        RunButton.IsEnabled = false;
        PluginCombo.IsEnabled = false;
        Results.Clear();

        // Rows are added before any network work, so every selected server appears as Running...
        // from the start.
        var resultItems = new Dictionary<ServerSelectionItem, ReloadResultItem>();
        foreach (var server in selectedServers)
        {
            var resultItem = new ReloadResultItem { ServerName = server.Name };
            Results.Add(resultItem);
            resultItems[server] = resultItem;
        }

        // Options are read once here, so changes the user makes during the run do not affect it.
        var notifyBefore = NotifyBeforeCheck.IsChecked == true;
        var notifyAfter = NotifyAfterCheck.IsChecked == true;
        // A blank message, after trimming, turns off both notifications even if their boxes are
        // checked.
        var message = MessageBox.Text.Trim();
        var notifyCommand = BroadcastRadio.IsChecked == true ? NotifyCommand.Broadcast : NotifyCommand.ServerChat;

        foreach (var server in selectedServers)
        {
            var resultItem = resultItems[server];

            // Servers without RCON details are marked as failed without any connection attempt.
            if (!server.HasRconCredentials)
            {
                resultItem.IsPending = false;
                resultItem.IsSuccess = false;
                resultItem.Message = "Skipped: no RCON host/port/password configured for this server.";
                continue;
            }

            var endpoint = server.ToEndpoint();
            var log = new List<string>();

            if (notifyBefore && !string.IsNullOrWhiteSpace(message))
            {
                // Each service call opens its own connection, so one server can be connected to up
                // to three times.
                var notify = await RconReloadService.SendMessageAsync(endpoint, message, notifyCommand, CancellationToken.None);
                // A failed pre-notify is only logged; the reload is still attempted.
                log.Add(notify.IsSuccess ? "Pre-notify sent." : "Pre-notify failed: " + notify.Message);
            }

            var reload = await RconReloadService.ReloadPluginAsync(
                endpoint,
                plugin.Name,
                plugin.ReloadMethod,
                plugin.ReloadCustomCommand,
                CancellationToken.None);
            log.Add(reload.Message);

            // The post-notify goes out only after a successful reload.
            if (reload.IsSuccess && notifyAfter && !string.IsNullOrWhiteSpace(message))
            {
                var notify = await RconReloadService.SendMessageAsync(endpoint, message, notifyCommand, CancellationToken.None);
                log.Add(notify.IsSuccess ? "Post-notify sent." : "Post-notify failed: " + notify.Message);
            }

            resultItem.IsPending = false;
            // Success reflects only the reload. Notification failures appear only in the joined
            // message, for example "Pre-notify sent. | Kits.Reload: OK".
            resultItem.IsSuccess = reload.IsSuccess;
            resultItem.Message = string.Join(" | ", log);
        }

        PluginCombo.IsEnabled = true;
        RunButton.IsEnabled = true;
        _isRunning = false;
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        // Setting DialogResult closes this modal dialog.
        DialogResult = true;
    }

    private async System.Threading.Tasks.Task ShowMessageAsync(string message, string title)
    {
        var messageBox = new Wpf.Ui.Controls.MessageBox
        {
            Owner = this,
            Title = title,
            Content = message,
            CloseButtonText = "OK",
        };

        await messageBox.ShowDialogAsync();
    }
}
