/*
 * Launcher window for the RCON tools. It keeps the main window's view model, and on each tool
 * button it first checks that the lists that tool needs are not empty, warning the user if they
 * are. Otherwise it opens the matching modal dialog, owned by this window, with the live server
 * and plugin collections.
 */
using System;
using System.Windows;
using Wpf.Ui.Controls;

namespace ConfigSync.Rcon;

/// <summary>
/// Hosts the two RCON tools ("Reload Plugin" and "Notify Players"). The server
/// and plugin lists come from the main window's view model.
/// </summary>
internal partial class RconToolsWindow : FluentWindow
{
    private readonly MainWindow.ConfigSyncViewModel _viewModel;

    public RconToolsWindow(MainWindow.ConfigSyncViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
    }

    /// <summary>
    /// Reload needs both servers and plugins. The warning box is awaited so the handler returns
    /// only after the user dismisses it.
    /// </summary>
    private async void ReloadPlugin_Click(object sender, RoutedEventArgs e)
    {
        if (_viewModel.Servers.Count == 0)
        {
            await ShowMessageAsync("Add at least one server first.", "No servers configured");
            return;
        }

        if (_viewModel.Plugins.Count == 0)
        {
            await ShowMessageAsync("Add at least one plugin first.", "No plugins configured");
            return;
        }

        var dialog = new ReloadPluginDialog(_viewModel.Servers, _viewModel.Plugins)
        {
            Owner = this,
        };
        // ShowDialog blocks until the dialog closes; its result is not used.
        dialog.ShowDialog();
    }

    private async void NotifyPlayers_Click(object sender, RoutedEventArgs e)
    {
        if (_viewModel.Servers.Count == 0)
        {
            await ShowMessageAsync("Add at least one server first.", "No servers configured");
            return;
        }

        // Notifying players needs no plugins, so only the server list is checked and passed.
        var dialog = new NotifyPlayersDialog(_viewModel.Servers)
        {
            Owner = this
        };
        dialog.ShowDialog();
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        Close();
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
