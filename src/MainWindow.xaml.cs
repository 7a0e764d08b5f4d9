/*
 * Each handler checks the selection it needs, writes a hint to ViewModel.Status and returns when
 * that selection is missing, then shows a dialog owned by this window. Only a dialog whose
 * ShowDialog returns true has its results copied into the view model or the selected item,
 * followed by a view-model call that saves or runs the job.
 */
using System.Windows;
using ConfigSync.Rcon;
using Wpf.Ui.Controls;

namespace ConfigSync;

/// <summary>
/// Opens the dialogs and hands their results to the view model, which runs the jobs and saves.
/// </summary>
public partial class MainWindow : FluentWindow
{
    public MainWindow()
    {
        InitializeComponent();
        // The view model already exists here because the property initializer runs before the
        // constructor body, so the XAML bindings resolve against the servers and plugins it has
        // loaded.
        DataContext = ViewModel;
    }

    public ConfigSyncViewModel ViewModel { get; } = new();

    private void AddServer_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new ServerDialog { Owner = this };
        if (dialog.ShowDialog() != true)
            return;

        // New servers start as neither Source nor Target. AddServer hooks the item so that later
        // box changes save, and it saves once now.
        ViewModel.AddServer(new ConfigSyncViewModel.ServerItem(new ServerRecord(
            dialog.ServerName,
            dialog.ServerPath,
            IsSource: false,
            IsTarget: false,
            dialog.RconHostResult,
            dialog.RconPortResult,
            dialog.RconEncryptedPasswordResult)));
    }

    private void EditServer_Click(object sender, RoutedEventArgs e)
    {
        if (ServerList.SelectedItem is not ConfigSyncViewModel.ServerItem server)
        {
            ViewModel.Status = "Select a server to edit.";
            return;
        }

        var dialog = new ServerDialog(server.Name, server.Path, server.RconHost, server.RconPort, server.RconEncryptedPasswordBase64) { Owner = this };
        if (dialog.ShowDialog() != true)
            return;

        // Name and Path changes are not among those Track saves on, which is why Save is called
        // explicitly below.
        server.Name = dialog.ServerName;
        server.Path = dialog.ServerPath;
        server.RconHost = dialog.RconHostResult;
        server.RconPort = dialog.RconPortResult;
        // When the dialog keeps the existing password, the stored encrypted value is left
        // untouched; otherwise the dialog's result replaces it.
        if (!dialog.KeepExistingRconPassword)
            server.RconEncryptedPasswordBase64 = dialog.RconEncryptedPasswordResult;
        ViewModel.Save();
    }

    private void ScanPlugins_Click(object sender, RoutedEventArgs e)
    {
        if (ServerList.SelectedItem is not ConfigSyncViewModel.ServerItem server)
        {
            ViewModel.Status = "Select the server to scan.";
            return;
        }

        ViewModel.ScanPlugins(server);
    }

    private void ReloadCommand_Click(object sender, RoutedEventArgs e)
    {
        if (PluginList.SelectedItem is not PluginDefinitionItem plugin)
        {
            ViewModel.Status = "Select a plugin first.";
            return;
        }

        var dialog = new PluginReloadSettingsDialog(plugin.Name, plugin.ReloadMethod, plugin.ReloadCustomCommand ?? string.Empty) { Owner = this };
        if (dialog.ShowDialog() != true)
            return;

        // These reload properties raise no change and trigger no save, so Save follows by hand.
        plugin.ReloadMethod = dialog.MethodResult;
        plugin.ReloadCustomCommand = dialog.CustomCommandResult;
        ViewModel.Save();
    }

    private void Sync_Click(object sender, RoutedEventArgs e)
    {
        if (PluginList.SelectedItem is not PluginDefinitionItem plugin)
        {
            ViewModel.Status = "Select the plugin to sync.";
            return;
        }

        ViewModel.SyncPlugin(plugin);
    }

    private void Settings_Click(object sender, RoutedEventArgs e)
    {
        // The dialog preselects the config file chosen here, on the selected server.
        string? currentConfigPath = null;
        if (ServerList.SelectedItem is ConfigSyncViewModel.ServerItem server && ConfigList.SelectedItem is ConfigFileRecord config)
        {
            try
            {
                // A relative path that leads out of the server folder throws; the exception is
                // swallowed so the dialog opens with nothing preselected.
                currentConfigPath = FileSync.GetSafeConfigurationPath(server.Path, config.RelativePath);
            }
            catch (ArgumentException)
            {
            }
        }

        var dialog = new GlobalSettingsDialog(ViewModel.MaxBackups, ViewModel.Servers, ViewModel.Plugins, currentConfigPath) { Owner = this };
        if (dialog.ShowDialog() != true)
            return;

        // The new limit is saved before restoring, so the restore's own backup of the replaced
        // file is pruned against the new value.
        ViewModel.MaxBackups = dialog.MaxBackups;
        ViewModel.Save();
        if (dialog.SelectedRestorePath is { } backupPath && dialog.SelectedTargetPath is { } targetPath)
            ViewModel.Restore(backupPath, targetPath);
    }

    private void RconTools_Click(object sender, RoutedEventArgs e)
    {
        // The RCON tools get the whole view model, and the dialog's result is ignored.
        new RconToolsWindow(ViewModel) { Owner = this }.ShowDialog();
    }
}
