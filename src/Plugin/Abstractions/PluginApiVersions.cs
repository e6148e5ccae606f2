using System;

namespace UninstallRec.Plugin.Abstractions
{
    /// <summary>
    /// The plugin API version this library speaks; it is also sent to the service as the client's
    /// version.
    /// </summary>
    public static class PluginApiVersions
    {
        public const string Current = "1.0";

        public static bool IsSupported(string version)
        {
            return string.Equals(version, Current, StringComparison.Ordinal);
        }
    }
}
