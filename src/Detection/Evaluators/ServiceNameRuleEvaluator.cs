using UninstallRec.Models;

namespace UninstallRec.Detection.Evaluators
{
    /// <summary>
    /// Matches against installed service names and display names.
    /// </summary>
    internal sealed class ServiceNameRuleEvaluator : BlacklistRuleEvaluatorBase
    {
        public ServiceNameRuleEvaluator()
            : base("ServiceName")
        {
        }

        public override RuleMatchResult Evaluate(ClientBlacklistRuleOutput rule, DetectionContext context)
        {
            var result = CreateResult(rule);
            // A service that is not present is a plain non-match, not an error.
            result.IsMatched = CollectionMatchHelper.TryMatchAny(
                context.ServiceNames,
                rule,
                out var actualValue,
                out var message);

            result.ActualValue = actualValue;
            result.Message = message;

            return result;
        }
    }
}
