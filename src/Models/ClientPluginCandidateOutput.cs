/*
 * Data shapes for plugin candidates: a list of products, each with identifiers, versions, a weight
 * and a list of match rules. Strings and lists start non-null. The types have no behavior.
 */
using System.Collections.Generic;

namespace UninstallRec.Models
{
    public class ClientPluginCandidateOutput
    {
        public List<ClientPluginCandidateItemOutput> Items { get; set; } = new List<ClientPluginCandidateItemOutput>();
    }

    public class ClientPluginCandidateItemOutput
    {
        public System.Guid AppPluginId { get; set; }
        public string ProductCode { get; set; } = string.Empty;
        public string ProductName { get; set; } = string.Empty;
        public string PluginApiVersion { get; set; } = string.Empty;
        public string PluginVersion { get; set; } = string.Empty;
        public int ProductWeight { get; set; }
        public List<ClientPluginMatchRuleOutput> Rules { get; set; } = new List<ClientPluginMatchRuleOutput>();
    }

    /// <summary>
    /// Has the same fields as ClientBlacklistRuleOutput but is a separate type. It cannot be handed
    /// to the blacklist evaluators, whose Evaluate takes ClientBlacklistRuleOutput, without copying
    /// it first.
    /// </summary>
    public class ClientPluginMatchRuleOutput
    {
        public System.Guid RuleId { get; set; }
        public string RuleType { get; set; } = string.Empty;
        public string Target { get; set; } = string.Empty;
        public string MatchOperator { get; set; } = string.Empty;
        public string? RegistryHive { get; set; }
        public string? RegistryView { get; set; }
        public string? ValueName { get; set; }
        public string? ExpectedValue { get; set; }
        public bool IgnoreCase { get; set; }
        public bool ExpandEnvironment { get; set; }
    }
}
