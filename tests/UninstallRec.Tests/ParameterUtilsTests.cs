using System;
using System.Text.RegularExpressions;
using UninstallRec.Utils;
using Xunit;

namespace UninstallRec.Tests
{
    /// <summary>
    /// Works on the library's own registry key, cleaned before and after each test.
    /// </summary>
    public sealed class ParameterUtilsTests : IDisposable
    {
        /// <summary>
        /// The values persist in the registry across tests, so each test starts and ends with
        /// Clean. Otherwise the nothing-set test would see earlier values.
        /// </summary>
        public ParameterUtilsTests()
        {
            UnRecRegUtils.Clean();
        }

        public void Dispose()
        {
            UnRecRegUtils.Clean();
        }

        [Fact]
        public void SetValues_AreReadBackThroughTheRegistry()
        {
            ParameterUtils.SetDeviceId("device-1");
            ParameterUtils.SetPackage("com.example.setup");
            ParameterUtils.SetPlatform("pc");
            ParameterUtils.SetVersion("3.1");

            // This proves Set writes through to the registry value "package", not only to memory.
            Assert.Equal("com.example.setup", UnRecRegUtils.ReadRegValue("package"));
            Assert.Equal(
                new[] { "device-1", "com.example.setup", "pc", "3.1" },
                new[] { ParameterUtils.GetDeviceId(), ParameterUtils.GetPackage(), ParameterUtils.GetPlatform(), ParameterUtils.GetVersion() });
        }

        [Fact]
        public void UseClientParameters_WinsInScopeAndRestoresOnDispose()
        {
            ParameterUtils.SetPackage("registry.package");

            // The scope overrides the stored values only until it is disposed.
            using (ParameterUtils.UseClientParameters("scoped-device", "scoped.package", "scoped-platform", "9.9"))
            {
                Assert.Equal("scoped.package", ParameterUtils.GetPackage());
                Assert.Equal("scoped-device", ParameterUtils.GetDeviceId());
            }

            Assert.Equal("registry.package", ParameterUtils.GetPackage());
        }

        [Fact]
        public void NothingSet_GivesGeneratedDeviceIdAndUnknownVersion()
        {
            // With nothing stored, the device id is generated as 32 upper-case hex digits, and the
            // version falls back to "unknown".
            Assert.Matches(new Regex("^[0-9A-F]{32}$"), ParameterUtils.GetDeviceId());
            Assert.Equal("unknown", ParameterUtils.GetVersion());
            Assert.Null(ParameterUtils.GetPackage());
        }

        [Fact]
        public void Clean_RemovesTheValues()
        {
            ParameterUtils.SetPackage("com.example.setup");

            UnRecRegUtils.Clean();

            Assert.Null(UnRecRegUtils.ReadRegValue("package"));
        }
    }
}
