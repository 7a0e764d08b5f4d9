/*
 * Tests for ScanPlugins, Save and the saving of server flags on MainWindow.ConfigSyncViewModel.
 * Each test uses one server under Root with neither flag set. Persistence is checked by building a
 * fresh view model, which reads back what was saved.
 */
namespace ConfigSync.Tests;

/// <summary>The main window's jobs, through its view model as the window calls it.</summary>
public sealed class MainWindowTests : SettingsTest
{
    private MainWindow.ConfigSyncViewModel ViewModelWithServer(string name, out MainWindow.ConfigSyncViewModel.ServerItem server)
    {
        var viewModel = new MainWindow.ConfigSyncViewModel();
        server = new MainWindow.ConfigSyncViewModel.ServerItem(new ServerRecord(name, Path.Combine(Root, name), false, false));
        viewModel.AddServer(server);
        return viewModel;
    }

    /// <summary>
    /// In the ArkApi layout, every folder under ArkApi/Plugins is a plugin, even an empty one. Shop
    /// lists config.json but not PluginInfo.json.
    /// </summary>
    [Fact]
    public void ScanOfArkApiPluginsListsEveryPluginFolderAndKeepsReloadMethodOnRescan()
    {
        const string plugins = "a/ShooterGame/Binaries/Win64/ArkApi/Plugins";
        Write($"{plugins}/Shop/config.json", "{}");
        Write($"{plugins}/Shop/PluginInfo.json", "{}");
        Directory.CreateDirectory(Path.Combine(Root, plugins, "Bare"));
        var viewModel = ViewModelWithServer("a", out var server);

        viewModel.ScanPlugins(server);

        Assert.Equal(["Bare", "Shop"], viewModel.Plugins.Select(plugin => plugin.Name).Order());
        var shop = viewModel.Plugins.Single(plugin => plugin.Name == "Shop");
        Assert.Equal("config.json", Assert.Single(shop.ConfigFiles).Name);
        Assert.Empty(viewModel.Plugins.Single(plugin => plugin.Name == "Bare").ConfigFiles);

        shop.ReloadMethod = PluginReloadMethodType.UnloadLoad;
        viewModel.Save();
        Write($"{plugins}/Shop/items.json", "{}");
        // A fresh view model sees both the saved UnloadLoad and the new items.json, so the
        // rescan's result persists without another Save call.
        viewModel.ScanPlugins(server);

        var reloaded = new MainWindow.ConfigSyncViewModel().Plugins.Single(plugin => plugin.Name == "Shop");
        Assert.Equal(PluginReloadMethodType.UnloadLoad, reloaded.ReloadMethod);
        Assert.Equal(2, reloaded.ConfigFiles.Count);
    }

    /// <summary>
    /// Without an ArkApi folder the whole server folder is scanned. Files under
    /// Plugins/&lt;name&gt;/Configs go to that plugin, with paths relative to the server folder,
    /// and root files go to a plugin named after the server.
    /// </summary>
    [Fact]
    public void ScanWithoutArkApiFolderTakesTheWholeServerAndPutsConfigsFilesUnderTheirPluginAndRootFilesUnderTheServer()
    {
        Write("b/Plugins/Foo/Configs/settings.ini", "x=1");
        Write("b/server.cfg", "x=1");
        var viewModel = ViewModelWithServer("b", out var server);

        viewModel.ScanPlugins(server);

        Assert.Equal(["b", "Foo"], viewModel.Plugins.Select(plugin => plugin.Name).Order());
        var foo = viewModel.Plugins.Single(plugin => plugin.Name == "Foo");
        // Path.Combine gives the platform's separator, as the scan records it.
        Assert.Equal(Path.Combine("Plugins", "Foo", "Configs", "settings.ini"), Assert.Single(foo.ConfigFiles).RelativePath);
        Assert.Equal("server.cfg", Assert.Single(viewModel.Plugins.Single(plugin => plugin.Name == "b").ConfigFiles).RelativePath);
    }

    [Fact]
    public void TickingSourceOrTargetIsSavedAtOnce()
    {
        ViewModelWithServer("a", out var server);

        // No Save call follows, so setting the flag must persist on its own.
        server.IsTarget = true;

        Assert.True(Assert.Single(new MainWindow.ConfigSyncViewModel().Servers).IsTarget);
    }
}
