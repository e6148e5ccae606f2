using System;
using System.IO;
using UninstallRec.Plugin.Abstractions;
using UninstallRec.Plugins;
using Xunit;

namespace UninstallRec.Tests
{
    /// <summary>
    /// Loads the plugin classes below from this test assembly.
    /// </summary>
    public sealed class PluginLoaderTests
    {
        private static readonly string PluginPath = typeof(PluginLoaderTests).Assembly.Location;

        [Fact]
        public void Load_PicksThePluginByCodeIgnoringCase()
        {
            Assert.IsType<AlphaPlugin>(PluginLoader.Load(PluginPath, "ALPHA"));
        }

        [Fact]
        public void Load_RefusesAmbiguousUnknownAndUnsupportedPlugins()
        {
            Assert.Contains("pluginCode", Assert.Throws<InvalidOperationException>(() => PluginLoader.Load(PluginPath)).Message);
            Assert.Contains("gamma", Assert.Throws<InvalidOperationException>(() => PluginLoader.Load(PluginPath, "gamma")).Message);
            Assert.Throws<NotSupportedException>(() => PluginLoader.Load(PluginPath, "old"));
            Assert.Throws<FileNotFoundException>(() => PluginLoader.Load(Path.Combine(Path.GetTempPath(), "no-such-plugin.dll")));
        }

        [UninstallRecPlugin("alpha")]
        public sealed class AlphaPlugin : IUninstallRecPlugin
        {
            public string PluginApiVersion => PluginApiVersions.Current;
        }

        [UninstallRecPlugin("old")]
        public sealed class OldApiPlugin : IUninstallRecPlugin
        {
            public string PluginApiVersion => "0.9";
        }
    }
}
