/*
 * Loads and saves application settings as indented JSON in settings.json beside the executable,
 * with enums written as names. Load converts an older servers.json when settings.json is absent,
 * and returns AppSettingsRecord.Empty when neither file exists or reading fails with an I/O,
 * access or JSON error. Save writes a temporary file and then moves it over settings.json.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ConfigSync;

internal static class ServerStore
{
    private static readonly string SettingsDirectory = AppContext.BaseDirectory;
    private static readonly string SettingsPath = Path.Combine(SettingsDirectory, "settings.json");
    private static readonly string LegacyServersPath = Path.Combine(SettingsDirectory, "servers.json");

    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };

    public static AppSettingsRecord Load()
    {
        if (!File.Exists(SettingsPath))
        {
            // The legacy file is read only while settings.json is absent; after the first Save it
            // is no longer consulted.
            return LoadLegacySettings();
        }

        try
        {
            // A JSON literal null deserializes to null and is replaced by the empty record.
            return JsonSerializer.Deserialize<AppSettingsRecord>(File.ReadAllText(SettingsPath), SerializerOptions)
                   ?? AppSettingsRecord.Empty;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            return AppSettingsRecord.Empty;
        }
    }

    public static void Save(AppSettingsRecord settings)
    {
        Directory.CreateDirectory(SettingsDirectory);

        var json = JsonSerializer.Serialize(settings, SerializerOptions);
        var tempPath = SettingsPath + ".tmp";
        // Any failure here leaves the existing settings.json untouched, because the old file is
        // replaced only by the move that follows.
        File.WriteAllText(tempPath, json);
        File.Move(tempPath, SettingsPath, overwrite: true);
    }

    private static AppSettingsRecord LoadLegacySettings()
    {
        if (!File.Exists(LegacyServersPath))
        {
            return AppSettingsRecord.Empty;
        }

        try
        {
            // Read without SerializerOptions; a null document becomes an empty list.
            var legacyServers = JsonSerializer.Deserialize<List<LegacyServerRecord>>(File.ReadAllText(LegacyServersPath)) ?? [];
            var servers = legacyServers.Select(server => new ServerRecord(server.Name, server.Path, server.IsSource, server.IsTarget)).ToList();
            // Plugins listed per server are merged by name ignoring case, and duplicate relative
            // paths are kept once, so two servers both listing "Plugins/Foo/config.json" under
            // "Foo" give one plugin with one config.
            var plugins = legacyServers
                .SelectMany(server => server.Plugins ?? Array.Empty<LegacyPluginRecord>())
                .GroupBy(plugin => plugin.Name, StringComparer.OrdinalIgnoreCase)
                .Select(
                    group => new PluginDefinitionRecord(
                        group.Key,
                        string.Empty,
                        group.Select(plugin => new ConfigFileRecord(Path.GetFileName(plugin.RelativePath), plugin.RelativePath))
                            .DistinctBy(config => config.RelativePath, StringComparer.OrdinalIgnoreCase)
                            .ToList(),
                        PluginReloadMethodType.NotSupported,
                        null,
                        null))
                .ToList();

            return new AppSettingsRecord(servers, plugins, GlobalSettings: null);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            return AppSettingsRecord.Empty;
        }
    }
}
