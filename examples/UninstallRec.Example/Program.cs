using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UninstallRec.Detection;
using UninstallRec.Models;
using UninstallRec.Plugin.Abstractions;
using UninstallRec.Plugins;
using UninstallRec.Utils;

namespace UninstallRec.Example
{
    /// <summary>
    /// What an uninstaller does with the library: asks the service, detects, asks for a plugin and
    /// runs it. Each failure the library reports is printed, not thrown.
    /// </summary>
    public static class Program
    {
        private const string ClientVersion = "1.0.0";

        public static async Task<int> Main(string[] args)
        {
            // Exit code 2 marks a usage error. Besides the base URL, up to two optional arguments
            // follow it: the plugin dll and the plugin code.
            if (args.Length < 1 || args.Length > 3)
            {
                Console.Error.WriteLine("Usage: UninstallRec.Example.exe <service base url> [<plugin dll> [<plugin code>]]");
                return 2;
            }

            // The service calls send these values as client headers, so they must be set before
            // the first request.
            ParameterUtils.SetPackage("com.example.uninstaller");
            ParameterUtils.SetPlatform("pc");
            ParameterUtils.SetVersion(ClientVersion);
            ServiceApi.Configure(args[0]);

            var available = await ServiceApi.CheckUninstallAdAvailableResultAsync();
            Console.WriteLine("Ad available: {0} ({1})", available.IsAvailable, available.Reason);

            var blacklist = SoftwareInstallDetector.Detect(await ServiceApi.GetBlacklistAsync());
            Console.WriteLine("Blacklist: {0} items, {1} installed", blacklist.TotalCount, blacklist.InstalledCount);

            foreach (var item in blacklist.Items)
            {
                Console.WriteLine(
                    "  {0}: {1} ({2}/{3}) {4}",
                    item.Name,
                    item.IsInstalled ? "installed" : "not installed",
                    item.MatchedCount,
                    item.RequiredCount,
                    item.Message);

                foreach (var rule in item.RuleResults)
                {
                    // A rule's Error wins over its Message, so a rule that failed to evaluate
                    // shows why instead of a plain non-match.
                    Console.WriteLine("    {0} {1}: {2} {3}", rule.RuleType, rule.Target, rule.IsMatched ? "matched" : "unmatched", rule.Error ?? rule.Message);
                }
            }

            var candidates = await ServiceApi.GetCandidatePluginsAsync();
            Console.WriteLine("Candidate plugins: {0}", candidates.Items.Count);

            var request = new ClientPluginRecommendationRequest
            {
                ClientInfo = new ClientPluginClientInfoInput
                {
                    ClientVersion = ClientVersion,
                    OSVersion = Environment.OSVersion.VersionString,
                    Arch = RuntimeInformation.OSArchitecture.ToString(),
                    PluginApiVersion = PluginApiVersions.Current
                }
            };

            // Every candidate is reported, installed or not, each with the outcome of its rules.
            foreach (var candidate in candidates.Items)
            {
                var product = DetectCandidate(candidate);
                Console.WriteLine("  {0}: {1}", candidate.ProductCode, product.IsInstalled ? "installed" : "not installed");
                request.InstalledProducts.Add(product);
            }

            var recommendation = await ServiceApi.RequestPluginRecommendationAsync(request);
            Console.WriteLine("Recommendation: assigned {0} ({1})", recommendation.Assigned, recommendation.Reason);

            // An unassigned recommendation is not a failure, so the exit code stays 0.
            if (!recommendation.Assigned || recommendation.Recommendation == null)
            {
                return 0;
            }

            Console.WriteLine("  {0}", JsonConvert.SerializeObject(recommendation.Recommendation));

            // The plugin runs only when a dll is given. A missing code reaches the loader as null,
            // and the loader then refuses an assembly that holds more than one plugin.
            if (args.Length > 1)
            {
                var ran = await PluginLoader.RunAsync(args[1], recommendation.Recommendation, args.ElementAtOrDefault(2));
                Console.WriteLine("Plugin went ahead: {0}", ran);
            }

            return 0;
        }

        /// <summary>
        /// A candidate's rules have the blacklist rule's fields, so the detector decides whether its
        /// product is installed, as one item where any rule is enough.
        /// </summary>
        private static ClientInstalledProductInput DetectCandidate(ClientPluginCandidateItemOutput candidate)
        {
            // MatchMode is left unset, which the detector treats as "any one rule is enough".
            var item = new ClientBlacklistItemOutput
            {
                Name = candidate.ProductName,
                Rules = candidate.Rules.Select(x => new ClientBlacklistRuleOutput
                {
                    RuleId = x.RuleId,
                    RuleType = x.RuleType,
                    Target = x.Target,
                    MatchOperator = x.MatchOperator,
                    RegistryHive = x.RegistryHive,
                    RegistryView = x.RegistryView,
                    ValueName = x.ValueName,
                    ExpectedValue = x.ExpectedValue,
                    IgnoreCase = x.IgnoreCase,
                    ExpandEnvironment = x.ExpandEnvironment
                }).ToList()
            };

            // The detector returns one result per item, in order, so the only item is at index 0.
            var result = SoftwareInstallDetector.Detect(new ClientBlacklistOutput { Items = { item } }).Items[0];

            // MatchedRules carries unmatched rules too, each with its Matched flag.
            return new ClientInstalledProductInput
            {
                AppPluginId = candidate.AppPluginId,
                ProductCode = candidate.ProductCode,
                IsInstalled = result.IsInstalled,
                MatchedRules = result.RuleResults.Select(x => new ClientMatchedRuleInput
                {
                    RuleId = x.RuleId,
                    RuleType = x.RuleType,
                    Matched = x.IsMatched,
                    Message = x.Message
                }).ToList()
            };
        }
    }
}
