using CommunityToolkit.Mvvm.ComponentModel;

namespace ConfigSync;

/// <summary>One plugin in the list, as PluginDefinitionRecord stores it.</summary>
public partial class PluginDefinitionItem : ObservableObject
{
    [ObservableProperty]
    private string rootRelativePath;

    [ObservableProperty]
    private IReadOnlyList<ConfigFileRecord> configFiles;

    [ObservableProperty]
    private PluginReloadMethodType reloadMethod;

    [ObservableProperty]
    private string? reloadCustomCommand;

    internal PluginDefinitionItem(PluginDefinitionRecord record)
    {
        Name = record.Name;
        rootRelativePath = record.RootRelativePath;
        configFiles = record.ConfigFiles;
        reloadMethod = record.ReloadMethod;
        reloadCustomCommand = record.ReloadCustomCommand;
        Version = record.Version;
    }

    public string Name { get; }

    public string? Version { get; }

    /// <summary>The name, with the version when one is known.</summary>
    public string DisplayLabel => string.IsNullOrWhiteSpace(Version) ? Name : $"{Name} {Version}";

    internal PluginDefinitionRecord ToRecord() =>
        new(Name, RootRelativePath, ConfigFiles, ReloadMethod, ReloadCustomCommand, Version);
}
