using UninstallRec.Models;

namespace UninstallRec.Detection.Evaluators
{
    /// <summary>
    /// Checks one kind of blacklist rule against local state; the detector uses the first one
    /// whose CanEvaluate accepts the rule type.
    /// </summary>
    public interface IBlacklistRuleEvaluator
    {
        bool CanEvaluate(string? ruleType);

        RuleMatchResult Evaluate(ClientBlacklistRuleOutput rule, DetectionContext context);
    }
}
