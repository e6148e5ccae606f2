/*
 * Stores and reads four client parameters: device ID, package, platform and version. Setters write
 * only to the registry through UnRecRegUtils, while getters check values set for the current async
 * flow by UseClientParameters first, then the registry, then a fallback for some. A scope from
 * UseClientParameters overrides the values for code in that flow until disposed, after which the
 * earlier scope's values return.
 */
using System;
using System.Threading;

namespace UninstallRec.Utils
{
    /// <summary>
    /// 参数传递工具类，用于在插件和核心模块之间传递deviceId、package和platform等信息
    /// </summary>
    public static class ParameterUtils
    {
        /// <summary>
        /// 设置设备ID
        /// </summary>
        /// <param name="deviceId">设备ID</param>
        public static void SetDeviceId(string deviceId)
        {
            UnRecRegUtils.WriteRegValue("deviceId", deviceId);
        }

        /// <summary>
        /// 设置安装程序唯一标识
        /// </summary>
        /// <param name="package">安装程序唯一标识</param>
        public static void SetPackage(string package)
        {
            UnRecRegUtils.WriteRegValue("package", package);
        }

        /// <summary>
        /// 设置平台类型
        /// </summary>
        /// <param name="platform">平台类型（如pc, android, ios等）</param>
        public static void SetPlatform(string platform)
        {
            UnRecRegUtils.WriteRegValue("platform", platform);
        }

        /// <summary>
        /// 设置安装程序版本
        /// </summary>
        /// <param name="version">安装程序版本</param>
        public static void SetVersion(string version)
        {
            UnRecRegUtils.WriteRegValue("version", version);
        }

        /// <summary>
        /// 获取设备ID
        /// </summary>
        /// <returns>设备ID</returns>
        public static string GetDeviceId()
        {
            // A blank scoped value counts as unset; only when scope and registry are both blank is
            // an ID generated, and it is not written back, so each such call recomputes it.
            string scopedDeviceId = CurrentParameters.Value?.DeviceId;
            if (!string.IsNullOrWhiteSpace(scopedDeviceId))
            {
                return scopedDeviceId;
            }

            string deviceId = UnRecRegUtils.ReadRegValue("deviceId");
            if (!string.IsNullOrWhiteSpace(deviceId))
            {
                return deviceId;
            }

            return DeviceIdGenerator.GenerateDeviceId();
        }

        /// <summary>
        /// 获取安装程序唯一标识
        /// </summary>
        /// <returns>安装程序唯一标识</returns>
        public static string GetPackage()
        {
            string scopedPackage = CurrentParameters.Value?.Package;
            if (!string.IsNullOrWhiteSpace(scopedPackage))
            {
                return scopedPackage;
            }

            // No fallback here: this returns null when neither the scope nor either registry hive
            // holds a value.
            return UnRecRegUtils.ReadRegValue("package");
        }

        /// <summary>
        /// 获取平台类型
        /// </summary>
        /// <returns>平台类型</returns>
        public static string GetPlatform()
        {
            string scopedPlatform = CurrentParameters.Value?.Platform;
            if (!string.IsNullOrWhiteSpace(scopedPlatform))
            {
                return scopedPlatform;
            }

            return UnRecRegUtils.ReadRegValue("platform");
        }

        /// <summary>
        /// 获取安装程序版本
        /// </summary>
        /// <returns>安装程序版本</returns>
        public static string GetVersion()
        {
            string scopedVersion = CurrentParameters.Value?.Version;
            if (!string.IsNullOrWhiteSpace(scopedVersion))
            {
                return scopedVersion;
            }

            string version = UnRecRegUtils.ReadRegValue("version");
            if (!string.IsNullOrWhiteSpace(version))
            {
                return version;
            }

            // Blank scope and registry values give the literal "unknown", so this never returns
            // null or blank.
            return "unknown";
        }

        /// <summary>
        /// AsyncLocal makes a value set in one call flow visible to awaits and tasks started from
        /// it, while concurrent flows keep their own.
        /// </summary>
        private static readonly AsyncLocal<ClientParameters> CurrentParameters = new AsyncLocal<ClientParameters>();

        /// <summary>
        /// The new scope replaces any outer scope entirely, so an outer package is not inherited; a
        /// null or blank field here falls through to the registry in the getters.
        /// </summary>
        public static IDisposable UseClientParameters(string deviceId, string package, string platform, string version)
        {
            ClientParameters previous = CurrentParameters.Value;
            CurrentParameters.Value = new ClientParameters
            {
                DeviceId = deviceId,
                Package = package,
                Platform = platform,
                Version = version
            };

            return new ClientParametersScope(previous);
        }

        private sealed class ClientParametersScope : IDisposable
        {
            private readonly ClientParameters _previous;
            private bool _disposed;

            public ClientParametersScope(ClientParameters previous)
            {
                _previous = previous;
            }

            public void Dispose()
            {
                if (_disposed)
                {
                    return;
                }

                // Restores the value captured when this scope was made, so nested scopes unwind
                // correctly when disposed innermost first; a second Dispose does nothing.
                CurrentParameters.Value = _previous;
                _disposed = true;
            }
        }

        private sealed class ClientParameters
        {
            public string DeviceId { get; set; }
            public string Package { get; set; }
            public string Platform { get; set; }
            public string Version { get; set; }
        }
    }
}
