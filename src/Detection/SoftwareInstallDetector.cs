/*
 * Runs a blacklist against the local machine and builds a BlacklistDetectionReport. Every rule of
 * an item is evaluated by the first evaluator whose CanEvaluate accepts the rule type. The matched
 * rules are counted, and the item's match mode then decides whether the item counts as installed.
 * One DetectionContext is shared by all items and rules, so each machine scan runs at most once
 * per Detect call. Null rules, unsupported types and exceptions from Evaluate become unmatched
 * results with an Error instead of stopping the report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UninstallRec.Detection.Evaluators;
using UninstallRec.Detection.Matching;
using UninstallRec.Models;

namespace UninstallRec.Detection
{
    public static class SoftwareInstallDetector
    {
        /// <summary>
        /// Order matters here, because the first evaluator that accepts a rule type is the one
        /// used.
        /// </summary>
        private static readonly IReadOnlyList<IBlacklistRuleEvaluator> DefaultEvaluators =
            new IBlacklistRuleEvaluator[]
            {
                new RegistryKeyRuleEvaluator(),
                new RegistryValueRuleEvaluator(),
                new ProcessNameRuleEvaluator(),
                new FileExistsRuleEvaluator(),
                new DirectoryExistsRuleEvaluator(),
                new EnvironmentVariableRuleEvaluator(),
                new ServiceNameRuleEvaluator(),
                new InstalledSoftwareNameRuleEvaluator()
            };

        /// <summary>
        /// Creates a new context on every call, so every call scans the machine again.
        /// </summary>
        public static BlacklistDetectionReport Detect(ClientBlacklistOutput? blacklist)
        {
            return Detect(blacklist, new DetectionContext(), DefaultEvaluators);
        }

        public static BlacklistDetectionReport Detect(
            ClientBlacklistOutput? blacklist,
            DetectionContext context,
            IEnumerable<IBlacklistRuleEvaluator>? evaluators)
        {
            var report = new BlacklistDetectionReport();

            // A null or empty blacklist gives a report with no items, so
            // HasInstalledBlacklistSoftware is false.
            if (blacklist?.Items == null || blacklist.Items.Count == 0)
            {
                return report;
            }

            var detectionContext = context ?? new DetectionContext();
            // Copied once so the sequence is not enumerated again for each rule. An empty
            // evaluator list makes every rule unsupported.
            var ruleEvaluators = (evaluators ?? DefaultEvaluators).ToList();

            foreach (var item in blacklist.Items)
            {
                report.Items.Add(DetectItem(item, detectionContext, ruleEvaluators));
            }

            return report;
        }

        private static BlacklistMatchResult DetectItem(
            ClientBlacklistItemOutput item,
            DetectionContext context,
            IReadOnlyList<IBlacklistRuleEvaluator> evaluators)
        {
            // RuleCount includes null rules, so the "All" mode compares MatchedCount against them
            // as well.
            var result = new BlacklistMatchResult
            {
                BlacklistId = item.BlacklistId,
                Name = item.Name ?? string.Empty,
                Description = item.Description,
                IsEnabled = item.IsEnabled,
                MatchMode = item.MatchMode ?? string.Empty,
                MinMatchCount = item.MinMatchCount,
                Version = item.Version,
                RuleCount = item.Rules?.Count ?? 0
            };

            // Disabled items return before any rule runs, leaving IsInstalled false and
            // RequiredCount 0.
            if (!item.IsEnabled)
            {
                result.Message = "Blacklist item is disabled.";
                return result;
            }

            if (item.Rules == null || item.Rules.Count == 0)
            {
                result.Message = "No rules configured.";
                return result;
            }

            foreach (var rule in item.Rules)
            {
                var ruleResult = EvaluateRule(rule, context, evaluators);
                result.RuleResults.Add(ruleResult);
            }

            // Rules that threw, were null or were unsupported all count as unmatched.
            result.MatchedCount = result.RuleResults.Count(x => x.IsMatched);

            ApplyMatchMode(result);

            return result;
        }

        private static RuleMatchResult EvaluateRule(
            ClientBlacklistRuleOutput rule,
            DetectionContext context,
            IReadOnlyList<IBlacklistRuleEvaluator> evaluators)
        {
            if (rule == null)
            {
                return new RuleMatchResult
                {
                    Message = "Rule is null.",
                    Error = "Rule is null."
                };
            }

            // Rule types are compared ignoring case, through CanEvaluate.
            var evaluator = evaluators.FirstOrDefault(x => x.CanEvaluate(rule.RuleType));

            if (evaluator == null)
            {
                var unsupported = RuleMatchResult.FromRule(rule);
                unsupported.Message = "Unsupported rule type.";
                unsupported.Error = "Unsupported rule type: " + (rule.RuleType ?? string.Empty);
                return unsupported;
            }

            try
            {
                return evaluator.Evaluate(rule, context);
            }
            catch (Exception ex)
            {
                var failed = RuleMatchResult.FromRule(rule);
                failed.Message = "Rule evaluation failed.";
                failed.Error = ex.Message;
                return failed;
            }
        }

        /// <summary>
        /// "All" needs every rule to match. "MinCount" needs at least MinMatchCount matches, and
        /// values below 1 are raised to 1. Any other mode, including an empty one, needs a single
        /// match. For example, with 5 rules and 3 matched: All gives false, MinCount 3 gives true,
        /// MinCount 0 requires 1 and gives true, and any other mode gives true.
        /// </summary>
        private static void ApplyMatchMode(BlacklistMatchResult result)
        {
            var mode = result.MatchMode ?? string.Empty;

            if (string.Equals(mode, "All", StringComparison.OrdinalIgnoreCase))
            {
                result.RequiredCount = result.RuleCount;
                result.IsInstalled = result.RuleCount > 0 && result.MatchedCount == result.RuleCount;
            }
            else if (string.Equals(mode, "MinCount", StringComparison.OrdinalIgnoreCase))
            {
                result.RequiredCount = Math.Max(1, result.MinMatchCount);
                result.IsInstalled = result.RuleCount > 0 && result.MatchedCount >= result.RequiredCount;
            }
            else
            {
                result.RequiredCount = 1;
                result.IsInstalled = result.MatchedCount > 0;
            }

            // This overwrites any message set earlier for the item.
            result.Message = result.IsInstalled
                ? "Matched blacklist installation rule."
                : "No blacklist installation rule matched.";
        }
    }
}
