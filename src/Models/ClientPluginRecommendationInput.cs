/*
 * Request describing the client for a plugin recommendation: installed products with their
 * per-rule outcomes, plus details of the client environment. The lists and the nested ClientInfo
 * are initialized, so a new request has empty collections rather than nulls.
 */
using System.Collections.Generic;

namespace UninstallRec.Models
{
    public class ClientPluginRecommendationRequest
    {
        public List<ClientInstalledProductInput> InstalledProducts { get; set; } = new List<ClientInstalledProductInput>();
        public ClientPluginClientInfoInput ClientInfo { get; set; } = new ClientPluginClientInfoInput();
    }

    public class ClientInstalledProductInput
    {
        /// <summary>
        /// Nullable, unlike the other ids here, so a product can be listed without a plugin id.
        /// </summary>
        public System.Guid? AppPluginId { get; set; }
        public string ProductCode { get; set; } = string.Empty;
        public bool IsInstalled { get; set; }
        public List<ClientMatchedRuleInput> MatchedRules { get; set; } = new List<ClientMatchedRuleInput>();
    }

    public class ClientMatchedRuleInput
    {
        public System.Guid RuleId { get; set; }
        public string RuleType { get; set; } = string.Empty;
        /// <summary>
        /// Matched and Message hold the same kind of information as IsMatched and Message on
        /// RuleMatchResult.
        /// </summary>
        public bool Matched { get; set; }
        public string Message { get; set; } = string.Empty;
    }

    public class ClientPluginClientInfoInput
    {
        public string ClientVersion { get; set; } = string.Empty;
        public string OSVersion { get; set; } = string.Empty;
        public string Arch { get; set; } = string.Empty;
        public string PluginApiVersion { get; set; } = string.Empty;
    }
}
