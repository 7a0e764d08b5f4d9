using CommunityToolkit.Mvvm.ComponentModel;

namespace ConfigSync;

/// <summary>One plugin in the list, as PluginDefinitionRecord stores it.</summary>
public partial class PluginDefinitionItem : ObservableObject
{
    /// <summary>Shown for the selected plugin, so a rescan raises a change.</summary>
    [ObservableProperty]
    private IReadOnlyList<ConfigFileRecord> configFiles;

    internal PluginDefinitionItem(PluginDefinitionRecord record)
    {
        Name = record.Name;
        RootRelativePath = record.RootRelativePath;
        configFiles = record.ConfigFiles;
        ReloadMethod = record.ReloadMethod;
        ReloadCustomCommand = record.ReloadCustomCommand;
        Version = record.Version;
    }

    public string Name { get; }

    public string RootRelativePath { get; set; }

    public PluginReloadMethodType ReloadMethod { get; set; }

    public string? ReloadCustomCommand { get; set; }

    public string? Version { get; }

    /// <summary>The name, with the version when one is known.</summary>
    public string DisplayLabel => string.IsNullOrWhiteSpace(Version) ? Name : $"{Name} {Version}";

    internal PluginDefinitionRecord ToRecord() =>
        new(Name, RootRelativePath, ConfigFiles, ReloadMethod, ReloadCustomCommand, Version);
}
