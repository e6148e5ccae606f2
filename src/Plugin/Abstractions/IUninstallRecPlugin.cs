namespace UninstallRec.Plugin.Abstractions
{
    /// <summary>
    /// Implemented by a plugin class; PluginLoader creates it with its parameterless constructor.
    /// </summary>
    public interface IUninstallRecPlugin
    {
        /// <summary>
        /// The plugin API the plugin was built against; PluginLoader refuses versions that
        /// PluginApiVersions does not support.
        /// </summary>
        string PluginApiVersion { get; }
    }
}
