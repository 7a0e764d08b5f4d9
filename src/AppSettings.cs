/*
 * Carries server and plugin lists with optional global settings, providing an empty instance and a
 * ten-backup fallback when global settings are missing.
 */
namespace ConfigSync;

internal sealed record AppSettingsRecord(
    IReadOnlyList<ServerRecord> Servers,
    IReadOnlyList<PluginDefinitionRecord> Plugins,
    GlobalSettingsRecord? GlobalSettings = null)
{
    public static AppSettingsRecord Empty { get; } = new(Array.Empty<ServerRecord>(), Array.Empty<PluginDefinitionRecord>());

    /// <summary>
    /// Creates a new record on each read rather than returning Default; both compare equal by
    /// value.
    /// </summary>
    public GlobalSettingsRecord EffectiveGlobalSettings => GlobalSettings ?? new GlobalSettingsRecord(10);
}

public sealed record GlobalSettingsRecord(int MaxBackups = 10)
{
    public static GlobalSettingsRecord Default { get; } = new(10);
}
