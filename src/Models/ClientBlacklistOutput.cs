/*
 * Data shapes for a blacklist received by the client: a list of items, each with a match mode, a
 * minimum match count and its detection rules. SoftwareInstallDetector reads these types.
 * RuleMatchResult.FromRule copies a rule's identifying fields into its result.
 */
using System.Collections.Generic;

namespace UninstallRec.Models
{
    public class ClientBlacklistOutput
    {
        public List<ClientBlacklistItemOutput> Items { get; set; } = new List<ClientBlacklistItemOutput>();
    }

    public class ClientBlacklistItemOutput
    {
        public System.Guid BlacklistId { get; set; }
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// SoftwareInstallDetector compares this with "All" and "MinCount" ignoring case; any other
        /// value means one match is enough.
        /// </summary>
        public string MatchMode { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to true, so an item whose flag is never set is evaluated.
        /// </summary>
        public bool IsEnabled { get; set; } = true;
        /// <summary>
        /// Read only in "MinCount" mode, where values below 1 act as 1.
        /// </summary>
        public int MinMatchCount { get; set; }
        public string? Description { get; set; }
        public int Version { get; set; }
        public List<ClientBlacklistRuleOutput> Rules { get; set; } = new List<ClientBlacklistRuleOutput>();
    }

    public class ClientBlacklistRuleOutput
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
        /// <summary>
        /// NormalizeTarget expands only Target; ExpectedValue is used as written.
        /// </summary>
        public bool ExpandEnvironment { get; set; }
    }
}
