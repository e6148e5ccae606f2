/*
 * Adds four client-identity headers to an outgoing HttpRequestMessage: device id, package,
 * platform and version. Their values are read from ParameterUtils each time Apply is called. Apply
 * works on a single request, so it must be called for each request before it is sent.
 */
using System;
using System.Net.Http;
using UninstallRec.Utils;

namespace UninstallRec.Network
{
    /// <summary>
    /// 说明：
    /// ====================================
    /// 全局设置 HTTP Header
    /// ====================================
    /// </summary>
    public static class UninstallRecHttpHeaderProvider
    {
        #region 方法: Apply
        /// <summary>
        /// 将客户端公共 Header 写入 HttpRequestMessage
        /// </summary>
        public static void Apply(HttpRequestMessage request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // 设置客户端唯一标识
            SetHeader(request, "x-client-deviceid", ParameterUtils.GetDeviceId());

            // 设置客户端包名
            SetHeader(request, "x-client-package", ParameterUtils.GetPackage());

            // 设置客户端平台标识
            SetHeader(request, "x-client-platform", ParameterUtils.GetPlatform());

            // 设置客户端当前版本
            SetHeader(request, "x-client-version", ParameterUtils.GetVersion());
        }
        #endregion

        #region 方法：SetHeader
        /// <summary>
        /// 设置请求头
        /// </summary>
        private static void SetHeader(HttpRequestMessage request, string name, string value)
        {
            // Removing first keeps Apply repeatable: a second call on the same request leaves one
            // value per header instead of two.
            request.Headers.Remove(name);
            // TryAddWithoutValidation skips header format checks, and a null value is sent as an
            // empty header instead of causing an error.
            request.Headers.TryAddWithoutValidation(name, value ?? string.Empty);
        }
        #endregion
    }
}
