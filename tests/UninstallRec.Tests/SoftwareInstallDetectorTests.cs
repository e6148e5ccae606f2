using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using UninstallRec.Detection;
using UninstallRec.Models;
using Xunit;

namespace UninstallRec.Tests
{
    /// <summary>
    /// Runs the detector on registry keys, files, folders and variables that each test makes and
    /// removes.
    /// </summary>
    public sealed class SoftwareInstallDetectorTests : IDisposable
    {
        /// <summary>
        /// The trailing backslash lets the id be appended as a subkey name.
        /// </summary>
        private const string UninstallPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        /// <summary>
        /// A fresh id per test keeps keys, folders and variables from colliding with leftovers or
        /// other runs.
        /// </summary>
        private readonly string _id = Guid.NewGuid().ToString("N");
        private readonly string _keyPath;
        private readonly string _directory;
        private readonly string _file;

        public SoftwareInstallDetectorTests()
        {
            _keyPath = @"SOFTWARE\UninstallRecTests\" + _id;
            // HKCU is used because a normal user can write there without elevation.
            using (var key = Registry.CurrentUser.CreateSubKey(_keyPath))
            {
                key.SetValue("DisplayVersion", "2.5.1");
            }

            using (var key = Registry.CurrentUser.CreateSubKey(UninstallPath + _id))
            {
                // The surrounding spaces check that software names are trimmed: the reported
                // ActualValue has none.
                key.SetValue("DisplayName", "  Test Product " + _id + " ");
            }

            _directory = Path.Combine(Path.GetTempPath(), "uninstallrec-" + _id);
            Directory.CreateDirectory(_directory);
            _file = Path.Combine(_directory, "app.exe");
            // An empty file is enough, since FileExists only tests presence.
            File.WriteAllText(_file, string.Empty);
            // The variable is set for this process only, which is where the detector reads it.
            Environment.SetEnvironmentVariable("UNINSTALLREC_TEST_" + _id, "Enabled");
        }

        public void Dispose()
        {
            // This removes the whole test parent key. With false, a missing key does not throw.
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\UninstallRecTests", false);
            Registry.CurrentUser.DeleteSubKeyTree(UninstallPath + _id, false);
            Directory.Delete(_directory, true);
            Environment.SetEnvironmentVariable("UNINSTALLREC_TEST_" + _id, null);
        }

        [Fact]
        public void Detect_MatchesEachRuleTypeAgainstLocalState()
        {
            var blacklist = Blacklist(
                Item("registry key", "", Rule("RegistryKey", _keyPath, hive: "HKCU")),
                Item("registry value", "", Rule("RegistryValue", _keyPath, "Equals", "2.5.1", hive: "hkey_current_user", valueName: "DisplayVersion")),
                Item("file", "", Rule("FileExists", _file)),
                Item("directory", "", Rule("DirectoryExists", _directory)),
                Item("variable", "", Rule("EnvironmentVariable", "UNINSTALLREC_TEST_" + _id, "Equals", "enabled", ignoreCase: true)),
                Item("process", "", Rule("ProcessName", Process.GetCurrentProcess().ProcessName, "Equals")),
                Item("software", "", Rule("InstalledSoftwareName", string.Empty, "Equals", "Test Product " + _id)),
                Item("service", "", Rule("ServiceName", "uninstallrec-no-such-service", "Equals")));

            var report = SoftwareInstallDetector.Detect(blacklist);

            // InstalledItems keeps blacklist order and leaves out the one uninstalled item.
            Assert.Equal(
                new[] { "registry key", "registry value", "file", "directory", "variable", "process", "software" },
                report.InstalledItems.Select(x => x.Name));
            Assert.Equal("2.5.1", report.Items[1].RuleResults[0].ActualValue);
            Assert.Equal("Test Product " + _id, report.Items[6].RuleResults[0].ActualValue);
            var service = report.Items[7].RuleResults[0];
            Assert.False(service.IsMatched);
            Assert.False(service.HasError);
        }

        [Fact]
        public void Detect_AppliesMatchModesAndReportsBadRules()
        {
            var hit = Rule("FileExists", _file);
            var miss = Rule("FileExists", _file + ".missing");

            // hit, miss, hit gives 2 matched of 3. That is installed when the minimum is 2, but
            // not when it is 3.
            var minTwo = Item("min two of three", "MinCount", hit, miss, hit);
            minTwo.MinMatchCount = 2;
            var minThree = Item("min three of three", "MinCount", hit, miss, hit);
            minThree.MinMatchCount = 3;
            var disabled = Item("disabled", "", hit);
            disabled.IsEnabled = false;

            var report = SoftwareInstallDetector.Detect(Blacklist(
                Item("all, one missing", "All", hit, miss),
                Item("all, every rule", "all", hit, hit),
                minTwo,
                minThree,
                Item("default, any one", "", miss, hit),
                disabled,
                Item("unsupported", "", Rule("Telepathy", "x")),
                Item("unknown hive", "", Rule("RegistryKey", _keyPath, hive: "HKEY_NOWHERE"))));

            Assert.Equal(
                new[] { false, true, true, false, true, false, false, false },
                report.Items.Select(x => x.IsInstalled));
            // RequiredCount is the rule count for All, MinMatchCount for MinCount, and 1 by
            // default. For example, "all, one missing" needs 2.
            Assert.Equal(new[] { 2, 2, 2, 3, 1 }, report.Items.Take(5).Select(x => x.RequiredCount));
            Assert.Equal("Blacklist item is disabled.", report.Items[5].Message);
            // A disabled item evaluates none of its rules.
            Assert.Empty(report.Items[5].RuleResults);
            Assert.Equal("Unsupported rule type: Telepathy", report.Items[6].RuleResults[0].Error);
            var unknownHive = report.Items[7].RuleResults[0];
            // An unknown hive is reported as a non-match with a message, not as an error.
            Assert.False(unknownHive.HasError);
            Assert.Contains("HKEY_NOWHERE", unknownHive.Message);
        }

        private static ClientBlacklistOutput Blacklist(params ClientBlacklistItemOutput[] items)
        {
            var blacklist = new ClientBlacklistOutput();
            blacklist.Items.AddRange(items);
            return blacklist;
        }

        private static ClientBlacklistItemOutput Item(string name, string matchMode, params ClientBlacklistRuleOutput[] rules)
        {
            return new ClientBlacklistItemOutput
            {
                Name = name,
                MatchMode = matchMode,
                Rules = rules.ToList()
            };
        }

        private static ClientBlacklistRuleOutput Rule(
            string ruleType,
            string target,
            string matchOperator = "",
            string? expectedValue = null,
            string? hive = null,
            string? valueName = null,
            bool ignoreCase = false)
        {
            return new ClientBlacklistRuleOutput
            {
                RuleType = ruleType,
                Target = target,
                MatchOperator = matchOperator,
                ExpectedValue = expectedValue,
                RegistryHive = hive,
                ValueName = valueName,
                IgnoreCase = ignoreCase
            };
        }
    }
}
