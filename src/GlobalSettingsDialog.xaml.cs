/*
 * Shows a modal settings window where the user edits the backup limit, browses timestamped backups
 * of one server's plugin config file, compares a backup with the current file, or picks one to
 * restore. The constructor fills the server and config combos and preselects a pair from the given
 * path. It then wires selection handlers so that each change rebuilds the backup list through
 * RefreshBackupList and LoadBackups. The caller reads the results from the public properties,
 * which are set just before DialogResult becomes true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;

namespace ConfigSync;

public partial class GlobalSettingsDialog : Wpf.Ui.Controls.FluentWindow
{
    public int MaxBackups { get; private set; }
    public string? SelectedRestorePath { get; private set; }
    public string? SelectedTargetPath { get; private set; }

    private readonly IReadOnlyList<MainWindow.ConfigSyncViewModel.ServerItem> _servers;
    private readonly IReadOnlyList<PluginDefinitionItem> _plugins;
    /// <summary>
    /// Kept parallel to BackupList when real backups are listed, so a list index selects the
    /// matching entry. When only the placeholder row is shown this list is empty, so every index
    /// check fails.
    /// </summary>
    private readonly List<BackupEntry> _backups = new();
    /// <summary>
    /// Resolved path of the currently selected config file, or null when the selection is
    /// incomplete or the path was rejected.
    /// </summary>
    private string? _configFilePath;

    public GlobalSettingsDialog(
        int maxBackups,
        IReadOnlyList<MainWindow.ConfigSyncViewModel.ServerItem> servers,
        IReadOnlyList<PluginDefinitionItem> plugins,
        string? currentConfigPath)
    {
        InitializeComponent();

        MaxBackupsBox.Text = maxBackups.ToString();
        _servers = servers;
        _plugins = plugins;

        foreach (var server in servers)
            ServerCombo.Items.Add(server.Name);

        foreach (var plugin in plugins)
        {
            foreach (var config in plugin.ConfigFiles)
                ConfigCombo.Items.Add(new ConfigEntry(plugin.Name, config.Name, config.RelativePath));
        }

        // The combo holds ConfigEntry records, so it shows the "Plugin / Config" text instead of
        // the record's ToString output.
        ConfigCombo.DisplayMemberPath = nameof(ConfigEntry.Display);

        // This runs before the selection handlers are attached, so preselecting does not trigger
        // extra refreshes. The single explicit refresh below loads the list. With no path, nothing
        // is selected and the list stays empty.
        if (currentConfigPath is not null)
            PreSelectFromPath(currentConfigPath);

        ServerCombo.SelectionChanged += (_, _) => RefreshBackupList();
        ConfigCombo.SelectionChanged += (_, _) => RefreshBackupList();
        BackupList.SelectionChanged += (_, _) =>
        {
            var ok = BackupList.SelectedIndex >= 0 && BackupList.SelectedIndex < _backups.Count;
            RestoreButton.IsEnabled = ok;
            // Diff also needs the current file to exist on disk, while Restore only needs a valid
            // backup row.
            DiffButton.IsEnabled = ok && _configFilePath is not null && System.IO.File.Exists(_configFilePath);
        };

        RefreshBackupList();

        AppVersionText.Text = "App version: " + BuildInfo.Version;
        MonacoVersionText.Text = "Monaco editor: " + BuildInfo.MonacoVersion;
        CommitText.Text = "Commit: " + BuildInfo.ShortCommitId;
        BuildDateText.Text = "Built: " + BuildInfo.BuildDate;
    }

    private void PreSelectFromPath(string configFilePath)
    {
        for (var i = 0; i < _servers.Count; i++)
        {
            var serverDir = Path.GetFullPath(_servers[i].Path);
            var full = Path.GetFullPath(configFilePath);

            // Case-insensitive prefix test on full paths. For example, server dir C:\srv and file
            // C:\srv\plugins\a.json give the relative path plugins\a.json.
            if (!full.StartsWith(serverDir, StringComparison.OrdinalIgnoreCase))
                continue;

            // Slashes are turned into the platform separator so the path can match an entry's
            // RelativePath whichever separator the input used.
            var relative = Path.GetRelativePath(serverDir, full)
                .Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

            for (var j = 0; j < ConfigCombo.Items.Count; j++)
            {
                if (ConfigCombo.Items[j] is ConfigEntry entry &&
                    entry.RelativePath.Equals(relative, StringComparison.OrdinalIgnoreCase))
                {
                    ServerCombo.SelectedIndex = i;
                    ConfigCombo.SelectedIndex = j;
                    return;
                }
            }
        }

        // No server and config pair matched, so the first item of each combo is selected, when
        // there is one.
        if (ServerCombo.Items.Count > 0)
            ServerCombo.SelectedIndex = 0;
        if (ConfigCombo.Items.Count > 0)
            ConfigCombo.SelectedIndex = 0;
    }

    private void RefreshBackupList()
    {
        BackupList.Items.Clear();
        _backups.Clear();
        // State is reset first, so any early return below leaves an empty list with both buttons
        // disabled.
        RestoreButton.IsEnabled = false;
        DiffButton.IsEnabled = false;
        _configFilePath = null;

        var serverIdx = ServerCombo.SelectedIndex;
        var configIdx = ConfigCombo.SelectedIndex;
        if (serverIdx < 0 || serverIdx >= _servers.Count)
            return;
        if (configIdx < 0 || ConfigCombo.Items[configIdx] is not ConfigEntry entry)
            return;

        string configFilePath;
        try
        {
            // If this throws ArgumentException, the list stays empty with no placeholder row and
            // _configFilePath stays null.
            configFilePath = FileSync.GetSafeConfigurationPath(_servers[serverIdx].Path, entry.RelativePath);
        }
        catch (ArgumentException)
        {
            return;
        }

        _configFilePath = configFilePath;

        LoadBackups(configFilePath);
    }

    private void LoadBackups(string configFilePath)
    {
        // Backups are looked for in a ".history" folder beside the config file itself.
        var dir = Path.Combine(Path.GetDirectoryName(configFilePath)!, ".history");
        var baseName = Path.GetFileName(configFilePath);

        if (!Directory.Exists(dir))
        {
            BackupList.Items.Add(new ListBoxItem
            {
                Content = "No backups found",
                IsEnabled = false,
                Foreground = System.Windows.Media.Brushes.Gray
            });
            return;
        }

        // For settings.json this matches files named settings.json.<stamp>.bak. Sorting the names
        // descending puts the newest first, because yyyyMMdd-HHmmss-fff stamps sort in time order
        // as strings.
        var files = Directory.GetFiles(dir, baseName + ".*.bak")
            .OrderByDescending(f => f)
            .ToList();

        if (files.Count == 0)
        {
            BackupList.Items.Add(new ListBoxItem
            {
                Content = "No backups found",
                IsEnabled = false,
                Foreground = System.Windows.Media.Brushes.Gray
            });
            return;
        }

        foreach (var file in files)
        {
            var entry = BackupEntry.FromPath(file);
            _backups.Add(entry);
            BackupList.Items.Add(entry.DisplayLabel);
        }
    }

    private void Restore_Click(object sender, RoutedEventArgs e)
    {
        var idx = BackupList.SelectedIndex;
        if (idx < 0 || idx >= _backups.Count || _configFilePath is null)
            return;

        // Nothing is copied here. The backup and target paths are handed back to the caller, which
        // performs the restore.
        SelectedRestorePath = _backups[idx].FilePath;
        SelectedTargetPath = _configFilePath;
        MaxBackups = ParseMaxBackups();
        DialogResult = true;
    }

    private void ViewDiff_Click(object sender, RoutedEventArgs e)
    {
        var idx = BackupList.SelectedIndex;
        if (idx < 0 || idx >= _backups.Count || _configFilePath is null)
            return;

        try
        {
            var backupContent = File.ReadAllText(_backups[idx].FilePath);
            // If the current file has been deleted since the list loaded, the backup is compared
            // against empty text.
            var currentContent = File.Exists(_configFilePath) ? File.ReadAllText(_configFilePath) : string.Empty;

            var language = GetMonacoLanguage(_configFilePath);
            var title = "Diff — " + Path.GetFileName(_configFilePath) + " vs backup " + _backups[idx].DisplayLabel;

            var diffWindow = new DiffWindow(title, backupContent, currentContent, language);
            diffWindow.Owner = this;
            diffWindow.Show();
        }
        catch (IOException ex)
        {
            MessageBox.Show(
                "Could not open diff.\n\n" + ex.Message,
                "Error",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
        catch (UnauthorizedAccessException ex)
        {
            MessageBox.Show(
                "Could not open diff.\n\n" + ex.Message,
                "Error",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    private static string GetMonacoLanguage(string filePath)
    {
        // .toml files use the ini highlighter. Any unlisted extension falls back to plaintext.
        return Path.GetExtension(filePath).ToLowerInvariant() switch
        {
            ".json" => "json",
            ".ini" => "ini",
            ".yaml" or ".yml" => "yaml",
            ".toml" => "ini",
            ".xml" => "xml",
            ".conf" or ".cfg" or ".txt" => "plaintext",
            _ => "plaintext"
        };
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        MaxBackups = ParseMaxBackups();
        DialogResult = true;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    private int ParseMaxBackups()
    {
        // Text that is not a number, or is negative, falls back to 10. For example "abc" gives 10,
        // "-3" gives 10 and "0" gives 0.
        return int.TryParse(MaxBackupsBox.Text, out var value) && value >= 0
            ? value
            : 10;
    }

    private sealed record ConfigEntry(string PluginName, string ConfigName, string RelativePath)
    {
        public string Display => $"{PluginName} / {ConfigName}";
    }

    private sealed record BackupEntry(string FilePath, string DisplayLabel)
    {
        public static BackupEntry FromPath(string filePath)
        {
            // Removing the .bak extension leaves "settings.json.<stamp>", so the part after the
            // last dot is the stamp. If it parses, the label shows the formatted time plus the
            // file name. If not, the label is just the file name, and with no dot at all it is the
            // full path.
            var baseName = Path.GetFileNameWithoutExtension(filePath);
            var dotIdx = baseName.LastIndexOf('.');
            var displayLabel = filePath;

            if (dotIdx >= 0)
            {
                var timestamp = baseName[(dotIdx + 1)..];
                if (DateTime.TryParseExact(timestamp, "yyyyMMdd-HHmmss-fff", null,
                        System.Globalization.DateTimeStyles.None, out var parsed))
                {
                    displayLabel = $"{parsed:yyyy-MM-dd  HH:mm:ss.fff}   ({Path.GetFileName(filePath)})";
                }
                else
                {
                    displayLabel = Path.GetFileName(filePath);
                }
            }

            return new BackupEntry(filePath, displayLabel);
        }
    }
}
