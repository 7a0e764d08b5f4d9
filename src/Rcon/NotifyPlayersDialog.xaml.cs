/*
 * Sends one message to each checked server in turn and shows a result row per server. Send first
 * checks the trimmed message and the server selection. It then adds each server's row before
 * contacting that server, so the list fills in as the loop runs. Servers without RCON credentials
 * are marked skipped and not contacted.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using Wpf.Ui.Controls;
using static ConfigSync.MainWindow.ConfigSyncViewModel;

namespace ConfigSync.Rcon;

/// <summary>
/// Modal dialog for sending an in-game message to all players on the selected
/// servers, either as a broadcast or as server chat.
/// </summary>
internal partial class NotifyPlayersDialog : FluentWindow
{
    public ObservableCollection<ServerSelectionItem> Servers { get; }

    /// <summary>
    /// Holds the rows of the latest send only, since each run clears it first.
    /// </summary>
    public ObservableCollection<ReloadResultItem> Results { get; } = [];

    /// <summary>
    /// The async handler yields at each await, so Send could fire again mid-run; this flag plus the
    /// disabled button stop overlapping sends.
    /// </summary>
    private bool _isRunning;

    /// <param name="servers">Servers to offer as targets.</param>
    public NotifyPlayersDialog(System.Collections.Generic.IEnumerable<MainWindow.ConfigSyncViewModel.ServerItem> servers)
    {
        InitializeComponent();
        Servers = new ObservableCollection<ServerSelectionItem>(
            servers.Select(s => new ServerSelectionItem(s)));
        // Binding to the window itself lets the XAML reach Servers and Results.
        DataContext = this;
    }

    private async void Send_Click(object sender, RoutedEventArgs e)
    {
        if (_isRunning)
            return;

        var message = MessageBox.Text.Trim();
        if (string.IsNullOrWhiteSpace(message))
        {
            await ShowMessageAsync("Enter a message to send.", "No message");
            return;
        }

        var selected = Servers.Where(s => s.IsChecked).ToList();
        if (selected.Count == 0)
        {
            await ShowMessageAsync("Check at least one server.", "No servers selected");
            return;
        }

        _isRunning = true;
        SendButton.IsEnabled = false;
        Results.Clear();

        // Only a definitely checked Broadcast radio picks Broadcast; false or null falls through
        // to ServerChat.
        var command = BroadcastRadio.IsChecked == true ? NotifyCommand.Broadcast : NotifyCommand.ServerChat;

        foreach (var server in selected)
        {
            var resultItem = new ReloadResultItem { ServerName = server.Name };
            // The row is added before the await so it can show as pending while the send runs.
            Results.Add(resultItem);

            if (!server.HasRconCredentials)
            {
                resultItem.IsPending = false;
                resultItem.IsSuccess = false;
                resultItem.Message = "Skipped: no RCON host/port/password configured for this server.";
                continue;
            }

            // Servers are awaited one after another, with no cancellation.
            var result = await RconReloadService.SendMessageAsync(server.ToEndpoint(), message, command, CancellationToken.None);
            resultItem.IsPending = false;
            resultItem.IsSuccess = result.IsSuccess;
            resultItem.Message = result.Message;
        }

        SendButton.IsEnabled = true;
        _isRunning = false;
    }

    private void Close_Click(object sender, RoutedEventArgs e) => DialogResult = true;

    private async Task ShowMessageAsync(string message, string title)
    {
        var dialog = new Wpf.Ui.Controls.MessageBox
        {
            Owner = this,
            Title = title,
            Content = message,
            CloseButtonText = "OK"
        };
        await dialog.ShowDialogAsync();
    }
}
