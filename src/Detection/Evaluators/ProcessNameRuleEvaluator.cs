/*
 * Matches the rule against the running-process names that DetectionContext captures on first use.
 * Processes started after that capture are not seen by later rules that share the context.
 */
using UninstallRec.Models;

namespace UninstallRec.Detection.Evaluators
{
    internal sealed class ProcessNameRuleEvaluator : BlacklistRuleEvaluatorBase
    {
        public ProcessNameRuleEvaluator()
            : base("ProcessName")
        {
        }

        public override RuleMatchResult Evaluate(ClientBlacklistRuleOutput rule, DetectionContext context)
        {
            var result = CreateResult(rule);
            result.IsMatched = CollectionMatchHelper.TryMatchAny(
                context.ProcessNames,
                rule,
                out var actualValue,
                out var message);

            // The process name that matched, in one of its two stored forms, or null.
            result.ActualValue = actualValue;
            result.Message = message;

            return result;
        }
    }
}
