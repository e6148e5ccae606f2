/*
 * Takes three snapshots of the local machine: program display names from the registry Uninstall
 * keys, running process names, and Windows service names. Each snapshot is loaded lazily on first
 * access and cached for the life of the instance. A context shared by many rules therefore scans
 * each source at most once, while a new context scans again. Each loader collects names into a
 * case-insensitive set to drop duplicates. Each loader also catches read and access errors, so a
 * partial or empty list comes back instead of an exception.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceProcess;

namespace UninstallRec.Detection
{
    public sealed class DetectionContext
    {
        /// <summary>
        /// Lazy created with this constructor runs its loader only once, even when several threads
        /// read the property at the same time.
        /// </summary>
        private readonly Lazy<IReadOnlyList<string>> _installedSoftwareNames =
            new Lazy<IReadOnlyList<string>>(LoadInstalledSoftwareNames);

        private readonly Lazy<IReadOnlyList<string>> _processNames =
            new Lazy<IReadOnlyList<string>>(LoadProcessNames);

        private readonly Lazy<IReadOnlyList<string>> _serviceNames =
            new Lazy<IReadOnlyList<string>>(LoadServiceNames);

        public IReadOnlyList<string> InstalledSoftwareNames => _installedSoftwareNames.Value;

        public IReadOnlyList<string> ProcessNames => _processNames.Value;

        public IReadOnlyList<string> ServiceNames => _serviceNames.Value;

        private static IReadOnlyList<string> LoadInstalledSoftwareNames()
        {
            // With OrdinalIgnoreCase, "App" and "APP" found under different views become one
            // entry. The set is copied into a List, so the order of names is not defined.
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Both the machine-wide and the per-user hives are scanned, each under every view that
            // GetRegistryViews yields.
            foreach (var hive in new[] { RegistryHive.LocalMachine, RegistryHive.CurrentUser })
            {
                foreach (var view in GetRegistryViews())
                {
                    TryLoadInstalledSoftwareNames(hive, view, names);
                }
            }

            return new List<string>(names);
        }

        /// <summary>
        /// Yields Default, then Registry64 only on a 64-bit OS, then Registry32. Default always
        /// equals one of the others, so the same keys can be read twice; the caller's set absorbs
        /// the duplicates. For example, a 64-bit process on a 64-bit OS reads the 64-bit view
        /// twice.
        /// </summary>
        private static IEnumerable<RegistryView> GetRegistryViews()
        {
            yield return RegistryView.Default;

            if (Environment.Is64BitOperatingSystem)
            {
                yield return RegistryView.Registry64;
            }

            yield return RegistryView.Registry32;
        }

        private static void TryLoadInstalledSoftwareNames(RegistryHive hive, RegistryView view, HashSet<string> names)
        {
            try
            {
                using var baseKey = RegistryKey.OpenBaseKey(hive, view);
                // OpenSubKey opens the key read-only and returns null when the key is missing,
                // which the next check handles.
                using var uninstallKey = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");

                if (uninstallKey == null)
                {
                    return;
                }

                foreach (var subKeyName in uninstallKey.GetSubKeyNames())
                {
                    try
                    {
                        using var subKey = uninstallKey.OpenSubKey(subKeyName);
                        // Convert.ToString turns a missing value (null) into an empty string, so
                        // entries without a DisplayName are skipped below.
                        var displayName = Convert.ToString(subKey?.GetValue("DisplayName"));

                        if (!string.IsNullOrWhiteSpace(displayName))
                        {
                            // Trimming makes names with stray leading or trailing spaces collapse
                            // into one entry.
                            names.Add(displayName.Trim());
                        }
                    }
                    catch
                    {
                        // 单个 Uninstall 子项读取失败不影响整体检测
                    }
                }
            }
            catch
            {
                // 注册表视图不可用时直接跳过
            }
        }

        private static IReadOnlyList<string> LoadProcessNames()
        {
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            Process[] processes;

            try
            {
                processes = Process.GetProcesses();
            }
            catch
            {
                // If the process list cannot be read at all, the result is empty rather than an
                // exception.
                return new List<string>();
            }

            foreach (var process in processes)
            {
                try
                {
                    var processName = process.ProcessName;

                    if (!string.IsNullOrWhiteSpace(processName))
                    {
                        names.Add(processName);
                        // Each name is stored both with and without ".exe", because ProcessName
                        // has no extension. For example, "notepad" adds "notepad" and
                        // "notepad.exe", so a rule written either way matches under Equals.
                        names.Add(processName + ".exe");
                    }
                }
                catch
                {
                    // 进程可能已退出或当前权限无法访问
                }
                finally
                {
                    // Disposing in finally releases each Process handle even when reading its name
                    // threw.
                    process.Dispose();
                }
            }

            return new List<string>(names);
        }

        private static IReadOnlyList<string> LoadServiceNames()
        {
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            ServiceController[] services;

            try
            {
                services = ServiceController.GetServices();
            }
            catch
            {
                return new List<string>();
            }

            foreach (var service in services)
            {
                try
                {
                    // Both the short service name and the display name are added, so a rule can
                    // target either one.
                    if (!string.IsNullOrWhiteSpace(service.ServiceName))
                    {
                        names.Add(service.ServiceName);
                    }

                    if (!string.IsNullOrWhiteSpace(service.DisplayName))
                    {
                        names.Add(service.DisplayName);
                    }
                }
                catch
                {
                    // 服务信息读取异常时跳过
                }
                finally
                {
                    // Disposed in finally for the same reason as the Process objects above.
                    service.Dispose();
                }
            }

            return new List<string>(names);
        }
    }
}
