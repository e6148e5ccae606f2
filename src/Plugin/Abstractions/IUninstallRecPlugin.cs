using System.Threading;
using System.Threading.Tasks;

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

        /// <summary>
        /// Acts on the recommendation, whose ConfigJson already holds the installer fields, and
        /// says whether it went ahead. The host calls it on an STA thread.
        /// </summary>
        Task<bool> RunAsync(PluginRecommendationInfo recommendation, CancellationToken cancellationToken);
    }
}
