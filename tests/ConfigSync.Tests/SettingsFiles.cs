namespace ConfigSync.Tests;

/// <summary>
/// ServerStore keeps settings.json and servers.json beside the program: tests that touch them run one
/// at a time in this collection, and each starts and ends without them.
/// </summary>
[CollectionDefinition(Name)]
public sealed class SettingsFiles
{
    public const string Name = "settings files";

    public static readonly string SettingsPath = Path.Combine(AppContext.BaseDirectory, "settings.json");
    public static readonly string LegacyServersPath = Path.Combine(AppContext.BaseDirectory, "servers.json");

    public static void Remove()
    {
        File.Delete(SettingsPath);
        File.Delete(LegacyServersPath);
    }
}

/// <summary>A test of the settings collection, with a temporary folder for the server trees it makes.</summary>
[Collection(SettingsFiles.Name)]
public abstract class SettingsTest : IDisposable
{
    protected SettingsTest()
    {
        SettingsFiles.Remove();
        Directory.CreateDirectory(Root);
    }

    protected string Root { get; } = Path.Combine(Path.GetTempPath(), "configsync-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        SettingsFiles.Remove();
        Directory.Delete(Root, recursive: true);
    }

    protected string Write(string relativePath, string content)
    {
        var path = Path.Combine(Root, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
        return path;
    }
}
