namespace UninstallRec.Plugin.Abstractions
{
    /// <summary>
    /// The plugin recommendation from requestPluginRecommendation, handed to the plugin that runs
    /// it.
    /// </summary>
    public class PluginRecommendationInfo
    {
        public string ConfigJson { get; set; }
        public string InstallerFileUrl { get; set; }
        public string InstallerArgs { get; set; }
    }
}
