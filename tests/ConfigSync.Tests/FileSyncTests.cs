/*
 * Tests for SyncPlugin and Restore on MainWindow.ConfigSyncViewModel, run against server folders
 * that each test builds under the temporary Root with Write. ViewModel sets a backup limit and
 * adds servers whose folders are Root/name. Plugin wraps relative paths in one "Shop" definition,
 * and Backups lists the .history backups of ConfigPath on one server. The assertions check the
 * status line, file contents and which folders exist afterwards.
 */
using System.Globalization;

namespace ConfigSync.Tests;

/// <summary>Sync and restore, through the view model as the main window calls it.</summary>
public sealed class FileSyncTests : SettingsTest
{
    private const string ConfigPath = "Plugins/Shop/config.json";

    /// <summary>
    /// Each tuple becomes a ServerItem with folder Root/name, so all servers in a test sit side by
    /// side under Root.
    /// </summary>
    private MainWindow.ConfigSyncViewModel ViewModel(int maxBackups, params (string Name, bool IsSource, bool IsTarget)[] servers)
    {
        var viewModel = new MainWindow.ConfigSyncViewModel { MaxBackups = maxBackups };
        foreach (var (name, isSource, isTarget) in servers)
            viewModel.AddServer(new MainWindow.ConfigSyncViewModel.ServerItem(new ServerRecord(name, Path.Combine(Root, name), isSource, isTarget)));
        return viewModel;
    }

    /// <summary>
    /// Each config file is named by the last segment of its path, so "../outside.json" is named
    /// "outside.json" while its relative path still leaves the server folder.
    /// </summary>
    private static PluginDefinitionItem Plugin(params string[] relativePaths) =>
        new(new PluginDefinitionRecord("Shop", "Plugins/Shop", relativePaths.Select(path => new ConfigFileRecord(Path.GetFileName(path), path)).ToList()));

    /// <summary>
    /// Backups are named config.json.&lt;timestamp&gt;.bak inside a .history folder beside the
    /// config. Directory.GetFiles throws if that folder is missing, so this is only called where a
    /// backup must exist.
    /// </summary>
    private string[] Backups(string server) =>
        Directory.GetFiles(Path.Combine(Root, server, "Plugins/Shop/.history"), "config.json.*.bak");

    /// <summary>
    /// There are four servers: src is the source, old holds different content, same already
    /// matches, and off is neither source nor target.
    /// </summary>
    [Fact]
    public void SyncCopiesToTargetsKeepsTheOldContentAsBackupAndLeavesEqualTargetsAlone()
    {
        Write($"src/{ConfigPath}", "new");
        Write($"old/{ConfigPath}", "old");
        Write($"same/{ConfigPath}", "new");
        var viewModel = ViewModel(10, ("src", true, false), ("old", false, true), ("same", false, true), ("off", false, false));

        viewModel.SyncPlugin(Plugin(ConfigPath));

        Assert.Equal("Synced Shop from src: 1 copied, 1 unchanged, 0 failed.", viewModel.Status);
        Assert.Equal("new", File.ReadAllText(Path.Combine(Root, "old", ConfigPath)));
        var backup = Path.GetFileName(Assert.Single(Backups("old")));
        Assert.Equal("old", File.ReadAllText(Path.Combine(Root, "old/Plugins/Shop/.history", backup)));
        // The settings dialog lists a backup by the timestamp between the file name and ".bak".
        var timestamp = Path.GetFileNameWithoutExtension(backup)["config.json.".Length..];
        // For example, config.json.20240101-120000-000.bak loses ".bak" and the "config.json."
        // prefix, leaving 20240101-120000-000, which must parse as the timestamp format.
        Assert.True(DateTime.TryParseExact(timestamp, "yyyyMMdd-HHmmss-fff", null, DateTimeStyles.None, out _));
        // A target whose content already matches gets no backup, so its .history folder is never
        // created.
        Assert.False(Directory.Exists(Path.Combine(Root, "same/Plugins/Shop/.history")));
        Assert.False(Directory.Exists(Path.Combine(Root, "off")));
    }

    /// <summary>
    /// dst starts as "0", and sync i backs up content i-1. Four syncs make backups 0 to 3, and with
    /// MaxBackups 2 only the newest two, "2" and "3", remain.
    /// </summary>
    [Fact]
    public void RepeatedSyncsKeepOnlyMaxBackups()
    {
        var viewModel = ViewModel(2, ("src", true, false), ("dst", false, true));
        Write($"dst/{ConfigPath}", "0");

        for (var i = 1; i <= 4; i++)
        {
            Write($"src/{ConfigPath}", i.ToString());
            viewModel.SyncPlugin(Plugin(ConfigPath));
            // Backup names carry milliseconds, so the pause gives each sync a later, distinct
            // timestamp.
            Thread.Sleep(5);
        }

        // Order makes the check independent of the file system's listing order.
        Assert.Equal(["2", "3"], Backups("dst").Select(File.ReadAllText).Order());
    }

    [Fact]
    public void PathsOutsideTheServerAndMissingSourcesFailAndTheOtherFilesGoOn()
    {
        Write($"src/{ConfigPath}", "new");
        var outside = Write("outside.json", "outside");
        var viewModel = ViewModel(10, ("src", true, false), ("dst", false, true));

        // The first two paths escape the server folder (one relative, one rooted), the third is
        // absent in src, and only the last one can be copied.
        viewModel.SyncPlugin(Plugin("../outside.json", outside, "Plugins/Shop/missing.json", ConfigPath));

        Assert.Equal("Synced Shop from src: 1 copied, 0 unchanged, 3 failed.", viewModel.Status);
        Assert.Equal("new", File.ReadAllText(Path.Combine(Root, "dst", ConfigPath)));
        // Nothing is written beside the server folders, and the rooted path keeps its content.
        Assert.Equal(["dst", "outside.json", "src"], Directory.GetFileSystemEntries(Root).Select(Path.GetFileName).Order());
        Assert.Equal("outside", File.ReadAllText(outside));
        Assert.False(File.Exists(Path.Combine(Root, "dst/Plugins/Shop/missing.json")));
    }

    [Fact]
    public void SyncWithoutSourceOrTargetSaysSo()
    {
        var viewModel = ViewModel(10, ("a", false, true));
        viewModel.SyncPlugin(Plugin(ConfigPath));
        Assert.Equal("Mark a server as Source first.", viewModel.Status);

        // The only server is now both source and target, yet the message still asks for another
        // server, so a source never counts as its own target.
        viewModel.Servers[0].IsSource = true;
        viewModel.SyncPlugin(Plugin(ConfigPath));
        Assert.Equal("Mark at least one other server as Target.", viewModel.Status);
    }

    [Fact]
    public void RestorePutsTheBackupBackAndBacksUpWhatItReplaced()
    {
        var backup = Write("dst/Plugins/Shop/.history/config.json.20240101-120000-000.bak", "backup");
        var target = Write($"dst/{ConfigPath}", "current");
        var viewModel = ViewModel(10);

        viewModel.Restore(backup, target);

        Assert.Equal("backup", File.ReadAllText(target));
        // Contains rather than Single, because the restored backup lies in the same .history
        // folder as the new one.
        Assert.Contains("current", Backups("dst").Select(File.ReadAllText));

        // Restore also works when the target file no longer exists.
        File.Delete(target);
        viewModel.Restore(backup, target);
        Assert.Equal("backup", File.ReadAllText(target));
    }
}
