using System.Collections.ObjectModel;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ConfigSync;

public partial class MainWindow
{
    /// <summary>
    /// The main window's state: the servers, the plugins and the backup limit, loaded from
    /// ServerStore at start and saved back after every change. Holds no WPF type, so the jobs it runs
    /// can be reached without a window.
    /// </summary>
    public partial class ConfigSyncViewModel : ObservableObject
    {
        public ConfigSyncViewModel()
        {
            var settings = ServerStore.Load();
            foreach (var server in settings.Servers)
                Track(new ServerItem(server));
            foreach (var plugin in settings.Plugins)
                Plugins.Add(new PluginDefinitionItem(plugin));
            MaxBackups = settings.EffectiveGlobalSettings.MaxBackups;
        }

        public ObservableCollection<ServerItem> Servers { get; } = [];

        public ObservableCollection<PluginDefinitionItem> Plugins { get; } = [];

        /// <summary>How many backups FileSync keeps per file; 0 keeps none.</summary>
        public int MaxBackups { get; set; }

        /// <summary>The status line: what the last action did, or what it needs selected.</summary>
        [ObservableProperty]
        private string status = string.Empty;

        public void Save()
        {
            ServerStore.Save(new AppSettingsRecord(
                Servers.Select(server => server.ToRecord()).ToList(),
                Plugins.Select(plugin => plugin.ToRecord()).ToList(),
                new GlobalSettingsRecord(MaxBackups)));
        }

        public void AddServer(ServerItem server)
        {
            Track(server);
            Save();
        }

        /// <summary>
        /// Scans the server's ArkApi plugins folder when it has one, else the whole server folder.
        /// Results merge by name without regard to case: a known plugin takes the new root path and
        /// config files and keeps its reload settings and version.
        /// </summary>
        public void ScanPlugins(ServerItem server)
        {
            var pluginsDirectory = Path.Combine(server.Path, "ShooterGame", "Binaries", "Win64", "ArkApi", "Plugins");
            List<DiscoveredPlugin> discovered;
            try
            {
                discovered = Directory.Exists(pluginsDirectory)
                    ? PluginScanner.ScanArkApiPlugins(server.Path, pluginsDirectory)
                    : PluginScanner.ScanAllDiscoveries(server.Path);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                Status = $"Scanning {server.Name} failed: {ex.Message}";
                return;
            }

            foreach (var found in discovered)
            {
                var configFiles = found.Configs.Select(config => new ConfigFileRecord(config.Name, config.RelativePath)).ToList();
                var known = Plugins.FirstOrDefault(plugin => plugin.Name.Equals(found.PluginName, StringComparison.OrdinalIgnoreCase));
                if (known is null)
                {
                    Plugins.Add(new PluginDefinitionItem(new PluginDefinitionRecord(found.PluginName, found.RootRelativePath, configFiles)));
                    continue;
                }

                known.RootRelativePath = found.RootRelativePath;
                known.ConfigFiles = configFiles;
            }

            Save();
            Status = $"Found {discovered.Count} plugin(s) on {server.Name}.";
        }

        /// <summary>
        /// Copies every config file of the plugin from the first Source server to every other Target
        /// server. A file that fails is counted and the rest go on.
        /// </summary>
        public void SyncPlugin(PluginDefinitionItem plugin)
        {
            var source = Servers.FirstOrDefault(server => server.IsSource);
            if (source is null)
            {
                Status = "Mark a server as Source first.";
                return;
            }

            var targets = Servers.Where(server => server.IsTarget && server != source).ToList();
            if (targets.Count == 0)
            {
                Status = "Mark at least one other server as Target.";
                return;
            }

            int copied = 0, unchanged = 0, failed = 0;
            foreach (var config in plugin.ConfigFiles)
            {
                foreach (var target in targets)
                {
                    try
                    {
                        var sourcePath = FileSync.GetSafeConfigurationPath(source.Path, config.RelativePath);
                        var targetPath = FileSync.GetSafeConfigurationPath(target.Path, config.RelativePath);
                        if (FileSync.CopyWithBackup(sourcePath, targetPath, MaxBackups))
                            copied++;
                        else
                            unchanged++;
                    }
                    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
                    {
                        failed++;
                    }
                }
            }

            Status = $"Synced {plugin.Name} from {source.Name}: {copied} copied, {unchanged} unchanged, {failed} failed.";
        }

        /// <summary>Puts a backup back over its file; the file it replaces is backed up first.</summary>
        public void Restore(string backupPath, string targetPath)
        {
            try
            {
                FileSync.CopyWithBackup(backupPath, targetPath, MaxBackups);
                Status = $"Restored {Path.GetFileName(targetPath)} from {Path.GetFileName(backupPath)}.";
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                Status = $"Restoring {Path.GetFileName(targetPath)} failed: {ex.Message}";
            }
        }

        /// <summary>Adds the server and saves whenever its Source or Target box changes.</summary>
        private void Track(ServerItem server)
        {
            server.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName is nameof(ServerItem.IsSource) or nameof(ServerItem.IsTarget))
                    Save();
            };
            Servers.Add(server);
        }

        /// <summary>One server in the list, as ServerRecord stores it.</summary>
        public partial class ServerItem : ObservableObject
        {
            [ObservableProperty]
            private string name;

            [ObservableProperty]
            private string path;

            [ObservableProperty]
            private bool isSource;

            [ObservableProperty]
            private bool isTarget;

            internal ServerItem(ServerRecord record)
            {
                name = record.Name;
                path = record.Path;
                isSource = record.IsSource;
                isTarget = record.IsTarget;
                RconHost = record.RconHost;
                RconPort = record.RconPort;
                RconEncryptedPasswordBase64 = record.RconEncryptedPasswordBase64;
            }

            public string? RconHost { get; set; }

            public int RconPort { get; set; }

            public string? RconEncryptedPasswordBase64 { get; set; }

            /// <summary>True with a host, a port above 0 and a stored password.</summary>
            public bool HasRconCredentials =>
                !string.IsNullOrWhiteSpace(RconHost) && RconPort > 0 && !string.IsNullOrEmpty(RconEncryptedPasswordBase64);

            internal ServerRecord ToRecord() =>
                new(Name, Path, IsSource, IsTarget, RconHost, RconPort, RconEncryptedPasswordBase64);
        }
    }
}
