/*
 * Finds configuration files under a server directory and groups them by the plugin folder that
 * owns them. A file counts as configuration when its extension is in a fixed set and its name
 * without extension is not in an excluded set, both compared ignoring case. ScanArkApiPlugins
 * treats each top-level folder of a plugins directory as one plugin, while ScanAllDiscoveries
 * walks the whole server tree and picks each file's plugin folder with FindPluginDirectory. Paths
 * are stored relative to the server path, and any entry whose path cannot be made relative is
 * skipped.
 */
using System.IO;

namespace ConfigSync;

internal static class PluginScanner
{
    /// <summary>
    /// Path.GetExtension keeps the leading dot, so "a.JSON" matches ".json"; a file without an
    /// extension yields an empty string and never matches.
    /// </summary>
    private static readonly HashSet<string> ConfigExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".json", ".ini", ".cfg", ".conf", ".yaml", ".yml", ".toml", ".xml", ".txt"
    };

    /// <summary>
    /// Matched against the name without extension, so "PluginInfo.json" and "pluginInfo.ini" are
    /// both excluded.
    /// </summary>
    private static readonly HashSet<string> ExcludedFileStems = new(StringComparer.OrdinalIgnoreCase)
    {
        "PluginInfo",
        "UI_mod_id"
    };

    public static bool IsExcludedConfigFileName(string fileNameOrPath)
    {
        var stem = Path.GetFileNameWithoutExtension(fileNameOrPath);
        return ExcludedFileStems.Contains(stem);
    }

    public static bool IsConfigurationFile(string fileNameOrPath)
    {
        return ConfigExtensions.Contains(Path.GetExtension(fileNameOrPath)) && !IsExcludedConfigFileName(fileNameOrPath);
    }

    public static List<DiscoveredPlugin> ScanArkApiPlugins(string serverPath, string pluginsDirectory)
    {
        var plugins = new List<DiscoveredPlugin>();

        // Only direct subfolders are taken, and each becomes a plugin even when it holds no
        // configuration files, in which case its list is empty.
        foreach (var dir in Directory.EnumerateDirectories(pluginsDirectory, "*", SearchOption.TopDirectoryOnly))
        {
            if (!FileSync.TryGetRelativePath(serverPath, dir, out var pluginRelative))
            {
                continue;
            }

            var configs = ScanDirectoryConfigs(serverPath, dir);
            plugins.Add(new DiscoveredPlugin(new DirectoryInfo(dir).Name, pluginRelative, configs));
        }

        return plugins;
    }

    public static List<(string Name, string RelativePath)> ScanDirectoryConfigs(string serverPath, string directory)
    {
        // A missing directory gives an empty list instead of letting enumeration throw.
        if (!Directory.Exists(directory))
        {
            return [];
        }

        var configs = new List<(string Name, string RelativePath)>();
        foreach (var filePath in EnumerateConfigurationFiles(directory))
        {
            if (FileSync.TryGetRelativePath(serverPath, filePath, out var configRelative))
            {
                configs.Add((GetConfigurationName(filePath), configRelative));
            }
        }

        return configs;
    }

    public static List<DiscoveredPlugin> ScanAllDiscoveries(string serverPath)
    {
        // Keyed by relative plugin path ignoring case, so every file from the same folder lands in
        // one entry.
        var plugins = new Dictionary<string, DiscoveredPlugin>(StringComparer.OrdinalIgnoreCase);

        foreach (var filePath in EnumerateConfigurationFiles(serverPath))
        {
            var pluginDirectory = FindPluginDirectory(filePath, serverPath);
            if (!FileSync.TryGetRelativePath(serverPath, pluginDirectory, out var pluginRelative))
            {
                continue;
            }

            if (!FileSync.TryGetRelativePath(serverPath, filePath, out var configRelative))
            {
                continue;
            }

            if (!plugins.TryGetValue(pluginRelative, out var plugin))
            {
                // The entry starts with no configs; this and later files are appended to it below.
                plugin = new DiscoveredPlugin(new DirectoryInfo(pluginDirectory).Name, pluginRelative, []);
                plugins[pluginRelative] = plugin;
            }

            plugin.Configs.Add((GetConfigurationName(filePath), configRelative));
        }

        return plugins.Values.ToList();
    }

    internal static string FindPluginDirectory(string filePath, string serverPath)
    {
        var parent = Directory.GetParent(filePath);
        if (parent is null)
        {
            // Only a root path has no parent, so such a file falls back to the server root.
            return serverPath;
        }

        // Checked before the upward walk, so "Plugins/Foo/Configs/a.json" maps to "Plugins/Foo".
        if (parent.Name.Equals("Configs", StringComparison.OrdinalIgnoreCase) && parent.Parent is not null)
        {
            return parent.Parent.FullName;
        }

        var current = parent;
        // Walks up until the next parent is a "Plugins" folder or the server root, so a file
        // nested deep under "Plugins/Foo" still maps to "Plugins/Foo"; a file directly in the
        // server root maps to the root.
        while (!PathsEqual(current.FullName, serverPath)
               && current.Parent is not null
               && !current.Parent.Name.Equals("Plugins", StringComparison.OrdinalIgnoreCase)
               && !PathsEqual(current.Parent.FullName, serverPath))
        {
            current = current.Parent;
        }

        return current.FullName;
    }

    internal static bool PathsEqual(string left, string right)
    {
        // Both sides become full paths with trailing separators removed, so "C:\Srv\" equals
        // "c:\srv".
        return Path.GetFullPath(left).TrimEnd(Path.DirectorySeparatorChar)
            .Equals(Path.GetFullPath(right).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase);
    }

    internal static string GetConfigurationName(string filePath)
    {
        // The name is the bare file name with extension, so two plugins' "config.json" share a
        // name and differ only by relative path.
        return Path.GetFileName(filePath);
    }

    internal static IEnumerable<string> EnumerateConfigurationFiles(string rootPath)
    {
        // Lazy and recursive; the filter applies the same test as IsConfigurationFile.
        return Directory.EnumerateFiles(rootPath, "*", SearchOption.AllDirectories)
            .Where(filePath => ConfigExtensions.Contains(Path.GetExtension(filePath)) && !IsExcludedConfigFileName(filePath));
    }
}
