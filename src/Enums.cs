/*
 * Declares server kinds and plugin reload strategies as named values.
 */
namespace ConfigSync
{
    public enum ServerType
    {
        /// <summary>
        /// Unknown is zero, the default value.
        /// </summary>
        Unknown,
        Asa,
        Ase,
    }

    public enum PluginReloadMethodType
    {
        NotSupported,
        UnloadLoad,
        CustomCommand,
    }
}
