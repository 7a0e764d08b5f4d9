namespace ConfigSync
{
	/// <summary>A discovered plugin with its root path and the config files to track.</summary>
	internal sealed record DiscoveredPlugin(
		string PluginName,
		string RootRelativePath,
		List<(string Name, string RelativePath)> Configs);
}
