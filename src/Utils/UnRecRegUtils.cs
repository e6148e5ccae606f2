/*
 * Keeps name-value settings under one subkey in the 32-bit registry view of both the current user
 * and local machine hives. Writes must succeed for the current user and are copied to local
 * machine when permitted; reads prefer the current user value and fall back to local machine;
 * Clean removes the subkey from both hives and drops an emptied parent.
 */
using Microsoft.Win32;

namespace UninstallRec.Utils
{
    /// <summary>
    /// UninstallRec注册表工具类
    /// </summary>
    public static class UnRecRegUtils
    {
        /// <summary>
        /// 写入注册表值
        /// </summary>
        /// <param name="name">注册表键名</param>
        /// <param name="value">注册表键值</param>
        public static void WriteRegValue(string name, object value)
        {
            // The 32-bit registry view below decides where the key lands on 64-bit Windows.
            string keyPath = @"SOFTWARE\Torlavex\UninstallRec";

            using (RegistryKey currentUserKey = RegistryKey
                .OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32)
                .CreateSubKey(keyPath, true)) // 第二个参数表示可写
            {
                // A failure creating or writing the current user key is not caught and reaches the
                // caller; only the local machine copy is optional.
                currentUserKey.SetValue(name, value);
                try
                {
                    using (RegistryKey localMachineKey = RegistryKey
                        .OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                        .CreateSubKey(keyPath, true))
                    {
                        localMachineKey?.SetValue(name, value);
                    }
                }
                catch
                {
                    // 兼容隔离 token 或受限权限场景：运行上下文写入 HKCU 成功即可继续执行。
                }
            }
        }

        /// <summary>
        /// 读取注册表值
        /// </summary>
        /// <param name="name">注册表键名</param>
        /// <returns>注册表键值</returns>
        public static string ReadRegValue(string name)
        {
            string keyPath = @"SOFTWARE\Torlavex\UninstallRec";

            using (RegistryKey currentUserKey = RegistryKey
                .OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32)
                .OpenSubKey(keyPath))
            {
                // A current user value hides the machine one, even an empty string, since only a
                // missing value falls through.
                string currentUserValue = currentUserKey?.GetValue(name)?.ToString();
                if (currentUserValue != null)
                {
                    return currentUserValue;
                }

                try
                {
                    using (RegistryKey localMachineKey = RegistryKey
                        .OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                        .OpenSubKey(keyPath))
                    {
                        // Null means neither hive holds the name, or the machine key could not be
                        // read.
                        return localMachineKey?.GetValue(name)?.ToString();
                    }
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// 清理注册表
        /// </summary>
        public static void Clean()
        {
            string keyPath = @"SOFTWARE\Torlavex";

            // Each hive is tried separately, so a denied local machine cleanup does not stop the
            // current user one, and no error is reported.
            foreach (RegistryHive hive in new[] { RegistryHive.CurrentUser, RegistryHive.LocalMachine })
            {
                try
                {
                    using (RegistryKey key = RegistryKey
                        .OpenBaseKey(hive, RegistryView.Registry32)
                        .OpenSubKey(keyPath, true)) // 第二个参数表示可写
                    {
                        if (key != null)
                        {
                            // False makes a missing UninstallRec subkey not an error; SubKeyCount
                            // then tells whether the parent still has other subkeys.
                            key.DeleteSubKeyTree("UninstallRec", false);
                            if (key.SubKeyCount == 0)
                            {
                                key.DeleteSubKeyTree("", false);
                            }
                        }
                    }
                }
                catch
                {
                    // 兼容隔离 token 或受限权限场景：忽略清理失败。
                }
            }
        }
    }
}
