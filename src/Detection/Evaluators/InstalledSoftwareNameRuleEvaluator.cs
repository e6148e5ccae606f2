/*
 * Matches the rule against display names read from the registry by the shared DetectionContext.
 * The first rule of this type triggers the registry scan.
 */
using UninstallRec.Models;

namespace UninstallRec.Detection.Evaluators
{
    internal sealed class InstalledSoftwareNameRuleEvaluator : BlacklistRuleEvaluatorBase
    {
        public InstalledSoftwareNameRuleEvaluator()
            : base("InstalledSoftwareName")
        {
        }

        public override RuleMatchResult Evaluate(ClientBlacklistRuleOutput rule, DetectionContext context)
        {
            var result = CreateResult(rule);
            result.IsMatched = CollectionMatchHelper.TryMatchAny(
                context.InstalledSoftwareNames,
                rule,
                out var actualValue,
                out var message);

            // The display name that matched, or null when none matched or the pattern was empty.
            result.ActualValue = actualValue;
            result.Message = message;

            return result;
        }
    }
}
