/*
 * Holds the outcome of one detection pass. A report holds one BlacklistMatchResult per blacklist
 * item, and each of those holds one RuleMatchResult per rule. SoftwareInstallDetector fills these
 * objects. The report's counts and installed list are not stored; they are recomputed from Items
 * each time they are read. RuleMatchResult.FromRule copies a rule's identifying fields, so every
 * evaluator starts from the same baseline and only has to set the match state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UninstallRec.Detection
{
    public class BlacklistDetectionReport
    {
        public List<BlacklistMatchResult> Items { get; set; } = new List<BlacklistMatchResult>();

        /// <summary>
        /// Returns 0 instead of throwing when Items has been set to null.
        /// </summary>
        public int TotalCount => Items?.Count ?? 0;

        public int InstalledCount => InstalledItems.Count;

        public bool HasInstalledBlacklistSoftware => InstalledCount > 0;

        /// <summary>
        /// Builds a new filtered list on every access, so InstalledCount and
        /// HasInstalledBlacklistSoftware each rescan Items. Changing the returned list does not
        /// change Items.
        /// </summary>
        public List<BlacklistMatchResult> InstalledItems => Items?.Where(x => x.IsInstalled).ToList() ?? new List<BlacklistMatchResult>();
        /// <summary>
        /// Local time taken when the report object is constructed, which is before any rule is
        /// evaluated.
        /// </summary>
        public DateTime CheckedAt { get; set; } = DateTime.Now;
    }

    public class BlacklistMatchResult
    {
        public System.Guid BlacklistId { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        public bool IsEnabled { get; set; }
        public string MatchMode { get; set; } = string.Empty;
        public int MinMatchCount { get; set; }
        public int Version { get; set; }

        public bool IsInstalled { get; set; }
        public int RuleCount { get; set; }
        public int MatchedCount { get; set; }
        /// <summary>
        /// The number of matched rules that the item's match mode demands. It stays 0 for disabled
        /// items and for items without rules, because SoftwareInstallDetector returns for those
        /// before the mode is applied.
        /// </summary>
        public int RequiredCount { get; set; }

        public string Message { get; set; } = string.Empty;

        public List<RuleMatchResult> RuleResults { get; set; } = new List<RuleMatchResult>();
    }

    public class RuleMatchResult
    {
        public System.Guid RuleId { get; set; }
        public string RuleType { get; set; } = string.Empty;
        public string Target { get; set; } = string.Empty;
        public string? ValueName { get; set; }
        public string? ExpectedValue { get; set; }

        public string MatchOperator { get; set; } = string.Empty;

        public bool IsMatched { get; set; }
        public string? ActualValue { get; set; }
        public string Message { get; set; } = string.Empty;
        public string? Error { get; set; }

        /// <summary>
        /// True only when Error has non-whitespace text. IsMatched false with no error means the
        /// check ran and simply found nothing.
        /// </summary>
        public bool HasError => !string.IsNullOrWhiteSpace(Error);

        /// <summary>
        /// String fields are coalesced to empty; IsMatched stays false and ActualValue and Error
        /// stay null. SoftwareInstallDetector checks for a null rule before it calls this.
        /// </summary>
        public static RuleMatchResult FromRule(Models.ClientBlacklistRuleOutput rule)
        {
            return new RuleMatchResult
            {
                RuleId = rule.RuleId,
                RuleType = rule.RuleType ?? string.Empty,
                Target = rule.Target ?? string.Empty,
                ValueName = rule.ValueName,
                MatchOperator = rule.MatchOperator ?? string.Empty,
                ExpectedValue = rule.ExpectedValue
            };
        }
    }
}
