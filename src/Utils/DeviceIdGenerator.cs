using System;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace UninstallRec.Utils
{
    /// <summary>
    /// 设备唯一标识生成器
    /// </summary>
    public class DeviceIdGenerator
    {
        // One random ID per process keeps machines whose generation fails from sharing an ID.
        private static readonly string FallbackDeviceId = Guid.NewGuid().ToString("N").ToUpper();

        /// <summary>
        /// 生成设备唯一标识
        /// </summary>
        /// <returns>设备唯一标识字符串</returns>
        public static string GenerateDeviceId()
        {
            // Any failure inside (such as MD5 refused by a FIPS-only policy) falls back to the
            // process's random ID.
            try
            {
                // 获取主板序列号
                string motherboardSerial = GetHardwareInfo("Win32_BaseBoard", "SerialNumber");
                // 获取操作系统序列号
                string osSerial = GetHardwareInfo("Win32_OperatingSystem", "SerialNumber");

                // WMI can return empty or nothing; falling back to the machine name keeps the hash
                // input non-empty.
                if (string.IsNullOrEmpty(motherboardSerial))
                {
                    motherboardSerial = Environment.MachineName;
                }
                if (string.IsNullOrEmpty(osSerial))
                {
                    // Using the user name here means the ID can differ per user when the OS serial
                    // is unavailable.
                    osSerial = Environment.UserName;
                }

                // 组合信息
                string combinedInfo = motherboardSerial  + osSerial;

                // 生成哈希值
                using (var md5 = MD5.Create())
                {
                    // MD5 gives 16 bytes; BitConverter yields "AB-CD-..." and removing dashes
                    // leaves 32 uppercase hex characters.
                    var hashBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(combinedInfo));
                    return BitConverter.ToString(hashBytes).Replace("-", "").ToUpper();
                }
            }
            catch
            {
                return FallbackDeviceId;
            }
        }

        /// <summary>
        /// 从WMI获取硬件信息
        /// </summary>
        /// <param name="wmiClass">WMI类名</param>
        /// <param name="propertyName">属性名</param>
        /// <returns>属性值</returns>
        private static string GetHardwareInfo(string wmiClass, string propertyName)
        {
            try
            {
                // Only the first instance with a non-null value is used; empty string means none
                // found or WMI failed.
                using (var searcher = new ManagementObjectSearcher($"SELECT {propertyName} FROM {wmiClass}"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        if (obj[propertyName] != null)
                        {
                            return obj[propertyName].ToString().Trim();
                        }
                    }
                }
            }
            catch
            {
                // WMI调用失败时忽略异常
            }
            return string.Empty;
        }
    }
}
