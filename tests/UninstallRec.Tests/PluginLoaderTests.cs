using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UninstallRec.Plugin.Abstractions;
using UninstallRec.Plugins;
using Xunit;

namespace UninstallRec.Tests
{
    /// <summary>
    /// Loads and runs the plugin classes below from this test assembly.
    /// </summary>
    public sealed class PluginLoaderTests
    {
        /// <summary>
        /// The plugin classes live in this test assembly, so its own file is the plugin dll.
        /// </summary>
        private static readonly string PluginPath = typeof(PluginLoaderTests).Assembly.Location;

        [Fact]
        public void Load_PicksThePluginByCodeIgnoringCase()
        {
            // The attribute says "alpha", so this shows codes are compared ignoring case.
            Assert.IsType<AlphaPlugin>(PluginLoader.Load(PluginPath, "ALPHA"));
        }

        [Fact]
        public void Load_RefusesAmbiguousUnknownAndUnsupportedPlugins()
        {
            // This assembly holds several plugins, so a missing code is refused with a message
            // naming pluginCode. An unknown code's message names that code.
            Assert.Contains("pluginCode", Assert.Throws<InvalidOperationException>(() => PluginLoader.Load(PluginPath)).Message);
            Assert.Contains("gamma", Assert.Throws<InvalidOperationException>(() => PluginLoader.Load(PluginPath, "gamma")).Message);
            // An API version other than Current makes Load throw NotSupportedException.
            Assert.Throws<NotSupportedException>(() => PluginLoader.Load(PluginPath, "old"));
            Assert.Throws<FileNotFoundException>(() => PluginLoader.Load(Path.Combine(Path.GetTempPath(), "no-such-plugin.dll")));
        }

        [Fact]
        public async Task RunAsync_RunsThePluginOnAnStaThreadWithTheInstallerFieldsInItsConfig()
        {
            var recommendation = new PluginRecommendationInfo
            {
                ConfigJson = "{\"theme\":\"dark\"}",
                InstallerFileUrl = "https://downloads.example/setup.exe",
                InstallerArgs = "/S"
            };

            Assert.True(await PluginLoader.RunAsync(PluginPath, recommendation, "alpha"));

            // Checked from inside the plugin, since only it sees the thread it ran on.
            Assert.Equal(ApartmentState.STA, AlphaPlugin.Apartment);
            // The plugin gets the recommendation's config with installerFileUrl and installerArgs
            // added alongside the original fields.
            var config = JObject.Parse(AlphaPlugin.ConfigJson);
            Assert.Equal("dark", (string)config["theme"]);
            Assert.Equal("https://downloads.example/setup.exe", (string)config["installerFileUrl"]);
            Assert.Equal("/S", (string)config["installerArgs"]);
        }

        [Fact]
        public async Task RunAsync_KeepsAConfigThatIsNotAnObjectUnderRawConfigJson()
        {
            // An array cannot take extra fields, so the config is kept as a string under
            // rawConfigJson.
            await PluginLoader.RunAsync(PluginPath, new PluginRecommendationInfo { ConfigJson = "[1,2]" }, "alpha");

            Assert.Equal("[1,2]", (string)JObject.Parse(AlphaPlugin.ConfigJson)["rawConfigJson"]);
        }

        [Fact]
        public async Task RunAsync_PassesThePluginsErrorToTheCaller()
        {
            // The plugin's own exception reaches the caller unwrapped, with its message intact.
            var error = await Assert.ThrowsAsync<InvalidOperationException>(
                () => PluginLoader.RunAsync(PluginPath, new PluginRecommendationInfo(), "broken"));

            Assert.Equal("installer failed", error.Message);
        }

        [UninstallRecPlugin("alpha")]
        public sealed class AlphaPlugin : IUninstallRecPlugin
        {
            // Static, since the loader makes a new instance on each run.
            public static ApartmentState Apartment;
            /// <summary>
            /// Tests in one xUnit class run one at a time, so these static fields do not mix runs.
            /// </summary>
            public static string ConfigJson;

            public string PluginApiVersion => PluginApiVersions.Current;

            public Task<bool> RunAsync(PluginRecommendationInfo recommendation, CancellationToken cancellationToken)
            {
                Apartment = Thread.CurrentThread.GetApartmentState();
                ConfigJson = recommendation.ConfigJson;
                return Task.FromResult(true);
            }
        }

        [UninstallRecPlugin("broken")]
        public sealed class BrokenPlugin : IUninstallRecPlugin
        {
            public string PluginApiVersion => PluginApiVersions.Current;

            public async Task<bool> RunAsync(PluginRecommendationInfo recommendation, CancellationToken cancellationToken)
            {
                // The yield makes the throw happen after the first await, so the failure travels
                // through the returned task.
                await Task.Yield();
                throw new InvalidOperationException("installer failed");
            }
        }

        [UninstallRecPlugin("old")]
        public sealed class OldApiPlugin : IUninstallRecPlugin
        {
            public string PluginApiVersion => "0.9";

            public Task<bool> RunAsync(PluginRecommendationInfo recommendation, CancellationToken cancellationToken)
            {
                return Task.FromResult(false);
            }
        }
    }
}
