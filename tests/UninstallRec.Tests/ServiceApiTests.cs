using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using ServiceStub;
using UninstallRec.Models;
using UninstallRec.Utils;
using Xunit;

namespace UninstallRec.Tests
{
    /// <summary>
    /// Calls ServiceApi against the service stand-in on a free loopback port.
    /// </summary>
    public sealed class ServiceApiTests : IDisposable
    {
        private readonly StringWriter _log = new StringWriter();
        private readonly string _baseUrl;
        private ServiceStubServer? _server;
        private string? _dataFolder;

        public ServiceApiTests()
        {
            // Port 0 lets the system pick a free port. The probe is stopped so the stub can bind
            // that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // The port is only probed, not held, so another process could take it before the stub
            // starts.
            _baseUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/api/";
            probe.Stop();
        }

        public void Dispose()
        {
            _server?.Dispose();
            // BaseUrl is static, so it is reset to keep later tests away from this stub's address.
            ServiceApi.BaseUrl = ServiceApi.DefaultBaseUrl;

            if (_dataFolder != null)
            {
                Directory.Delete(_dataFolder, true);
            }
        }

        [Fact]
        public async Task EachCall_ReadsItsDataFromTheService()
        {
            Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stub-data"));

            var available = await ServiceApi.CheckUninstallAdAvailableResultAsync();
            var blacklist = await ServiceApi.GetBlacklistAsync();
            var candidates = await ServiceApi.GetCandidatePluginsAsync();
            // An empty request is still answered from the stub's data files.
            var recommendation = await ServiceApi.RequestPluginRecommendationAsync(new ClientPluginRecommendationRequest());

            Assert.True(available.IsAvailable);
            Assert.Equal(3, blacklist.Items.Count);
            Assert.Equal("HKLM", blacklist.Items[0].Rules[0].RegistryHive);
            Assert.Equal("Version", candidates.Items[1].Rules[0].ValueName);
            Assert.True(recommendation.Assigned);
            Assert.Equal("/S /campaign=uninstall", recommendation.Recommendation?.InstallerArgs);
        }

        [Fact]
        public async Task HttpErrorsAndBodiesThatAreNotJson_GiveTheFallbacks()
        {
            _dataFolder = Path.Combine(Path.GetTempPath(), "uninstallrec-data-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_dataFolder);
            // Only getCandidatePlugins has a data file, and it is not JSON. The other calls find
            // no data at all.
            File.WriteAllText(Path.Combine(_dataFolder, "getCandidatePlugins.json"), "not json");
            Start(_dataFolder);

            var available = await ServiceApi.CheckUninstallAdAvailableResultAsync();
            // A null request gives the fallback result, not an exception.
            var recommendation = await ServiceApi.RequestPluginRecommendationAsync(null);

            // Failed calls return fallbacks: not available or not assigned with Reason
            // "RequestFailed", and empty item lists.
            Assert.False(available.IsAvailable);
            Assert.Equal("RequestFailed", available.Reason);
            Assert.Empty((await ServiceApi.GetBlacklistAsync()).Items);
            Assert.Empty((await ServiceApi.GetCandidatePluginsAsync()).Items);
            Assert.False(recommendation.Assigned);
            Assert.Equal("RequestFailed", recommendation.Reason);
        }

        [Fact]
        public void BaseUrl_RefusesEmptyAndRelativeValuesAndKeepsTheOldOne()
        {
            // Given without a trailing slash, the URL is read back with one.
            ServiceApi.Configure("http://127.0.0.1:1/api");

            Assert.Throws<ArgumentException>(() => ServiceApi.BaseUrl = " ");
            Assert.Throws<ArgumentException>(() => ServiceApi.Configure("api/v2"));
            // Both refused values leave the earlier URL in place.
            Assert.Equal("http://127.0.0.1:1/api/", ServiceApi.BaseUrl);
        }

        [Fact]
        public async Task ClientHeaders_CarryTheValuesOfTheParameterScope()
        {
            // No data files are needed, since the test only checks the headers the stub logs.
            Start(Path.GetTempPath());

            using (ParameterUtils.UseClientParameters("device-42", "com.example.scoped", "pc", "7.0"))
            {
                await ServiceApi.GetBlacklistAsync();
            }

            Assert.Contains("deviceid=device-42 package=com.example.scoped platform=pc version=7.0", _log.ToString());
        }

        private void Start(string dataFolder)
        {
            _server = new ServiceStubServer(_baseUrl, dataFolder, _log);
            _server.Start();
            ServiceApi.Configure(_baseUrl);
        }
    }
}
