using System.Reflection;

namespace ConfigSync;

/// <summary>
/// What the settings dialog shows about this build, read from the assembly's attributes.
/// </summary>
internal static class BuildInfo
{
    /// <summary>The version of the Monaco editor that DiffWindow loads.</summary>
    public const string MonacoVersion = "0.52.2";

    private static readonly Assembly Assembly = typeof(BuildInfo).Assembly;

    public static string Version => Assembly.GetName().Version?.ToString() ?? "unknown";

    /// <summary>
    /// The SDK appends "+&lt;commit&gt;" to the informational version when it builds in a git checkout.
    /// </summary>
    public static string ShortCommitId
    {
        get
        {
            var informationalVersion = Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
            var plus = informationalVersion?.IndexOf('+') ?? -1;
            if (plus < 0)
                return "unknown";

            var commit = informationalVersion![(plus + 1)..];
            return commit.Length > 7 ? commit[..7] : commit;
        }
    }

    /// <summary>Stamped at build time by the AssemblyMetadata item "BuildDate" in the project file.</summary>
    public static string BuildDate =>
        Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == "BuildDate")?.Value ?? "unknown";
}
