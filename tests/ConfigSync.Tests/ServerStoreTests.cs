/*
 * Tests for ServerStore.Load and Save, using settings.json and the legacy servers.json beside the
 * program. Through SettingsTest, each test starts with neither file present. They cover migrating
 * the legacy server list, a full save-and-load round trip, and unreadable JSON.
 */
namespace ConfigSync.Tests;

public sealed class ServerStoreTests : SettingsTest
{
    /// <summary>
    /// The legacy file gives servers in order with their flags. Plugin entries from all servers
    /// merge by name regardless of case, keeping the first spelling "Shop", and config files merge
    /// by name, so the shared config.json appears once.
    /// </summary>
    [Fact]
    public void ServersJsonAloneMigratesToOneSettingsRecordWithPluginsMergedByName()
    {
        File.WriteAllText(SettingsFiles.LegacyServersPath, """
            [
              { "Name": "A", "Path": "/srv/a", "IsSource": true, "IsTarget": false,
                "Plugins": [ { "Name": "Shop", "RelativePath": "Plugins/Shop/config.json" } ] },
              { "Name": "B", "Path": "/srv/b", "IsSource": false, "IsTarget": true,
                "Plugins": [ { "Name": "SHOP", "RelativePath": "Plugins/Shop/config.json" },
                             { "Name": "shop", "RelativePath": "Plugins/Shop/items.json" } ] }
            ]
            """);

        var settings = ServerStore.Load();

        Assert.Equal(["A", "B"], settings.Servers.Select(server => server.Name));
        Assert.True(settings.Servers[0].IsSource);
        Assert.True(settings.Servers[1].IsTarget);
        var plugin = Assert.Single(settings.Plugins);
        Assert.Equal("Shop", plugin.Name);
        Assert.Equal(["config.json", "items.json"], plugin.ConfigFiles.Select(config => config.Name));
        // Migrated plugins default to NotSupported, and MaxBackups defaults to 10.
        Assert.Equal(PluginReloadMethodType.NotSupported, plugin.ReloadMethod);
        Assert.Equal(10, settings.EffectiveGlobalSettings.MaxBackups);
    }

    /// <summary>
    /// RCON host, port and stored password text, the reload method with its custom command, and the
    /// backup limit must all survive a save and load.
    /// </summary>
    [Fact]
    public void SavedSettingsLoadBackWithRconFieldsReloadMethodAndMaxBackups()
    {
        ServerStore.Save(new AppSettingsRecord(
            [new ServerRecord("A", "/srv/a", true, false, "127.0.0.1", 27020, "c2VjcmV0")],
            [new PluginDefinitionRecord("Shop", "Plugins/Shop", [new ConfigFileRecord("config.json", "Plugins/Shop/config.json")], PluginReloadMethodType.CustomCommand, "Shop.Reload")],
            new GlobalSettingsRecord(3)));

        var settings = ServerStore.Load();

        var server = Assert.Single(settings.Servers);
        Assert.Equal(("127.0.0.1", 27020, "c2VjcmV0"), (server.RconHost, server.RconPort, server.RconEncryptedPasswordBase64));
        var plugin = Assert.Single(settings.Plugins);
        Assert.Equal((PluginReloadMethodType.CustomCommand, "Shop.Reload"), (plugin.ReloadMethod, plugin.ReloadCustomCommand));
        Assert.Equal("Plugins/Shop/config.json", Assert.Single(plugin.ConfigFiles).RelativePath);
        Assert.Equal(3, settings.EffectiveGlobalSettings.MaxBackups);
    }

    /// <summary>
    /// Malformed settings.json loads as empty lists instead of throwing.
    /// </summary>
    [Fact]
    public void InvalidSettingsJsonLoadsAsEmptySettings()
    {
        File.WriteAllText(SettingsFiles.SettingsPath, "{ not json");

        var settings = ServerStore.Load();

        Assert.Empty(settings.Servers);
        Assert.Empty(settings.Plugins);
    }
}
