/*
 * Immutable records describe servers, plugin definitions with their config files, and an older
 * layout that listed plugins under each server.
 */
using System.Collections.Generic;

namespace ConfigSync
{
    /// <summary>
    /// A server may be source, target, both or neither; unless given, the RCON host and password
    /// stay null and the port is 0.
    /// </summary>
    internal sealed record ServerRecord(
        string Name,
        string Path,
        bool IsSource,
        bool IsTarget,
        string? RconHost = null,
        int RconPort = 0,
        string? RconEncryptedPasswordBase64 = null);

    /// <summary>
    /// Unless given, ReloadMethod is NotSupported and the custom command and version stay null.
    /// </summary>
    internal sealed record PluginDefinitionRecord(
        string Name,
        string RootRelativePath,
        IReadOnlyList<ConfigFileRecord> ConfigFiles,
        PluginReloadMethodType ReloadMethod = PluginReloadMethodType.NotSupported,
        string? ReloadCustomCommand = null,
        string? Version = null);

    public sealed record ConfigFileRecord(
        string Name,
        string RelativePath);

    // Legacy model kept for migration from older config files.
    internal sealed record LegacyServerRecord(
        string Name,
        string Path,
        bool IsSource,
        bool IsTarget,
        IReadOnlyList<LegacyPluginRecord>? Plugins = null);

    internal sealed record LegacyPluginRecord(
        string Name,
        string RelativePath);
}
