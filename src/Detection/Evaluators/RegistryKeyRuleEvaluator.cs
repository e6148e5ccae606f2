using Microsoft.Win32;
using UninstallRec.Models;

namespace UninstallRec.Detection.Evaluators
{
    /// <summary>
    /// Matches when the key exists; MatchOperator is ignored.
    /// </summary>
    internal sealed class RegistryKeyRuleEvaluator : RegistryRuleEvaluatorBase
    {
        public RegistryKeyRuleEvaluator()
            : base("RegistryKey")
        {
        }

        protected override RuleMatchResult EvaluateKey(ClientBlacklistRuleOutput rule, string path, RegistryKey? key)
        {
            var result = CreateResult(rule);
            // ActualValue holds the probed path, since a key has no single value to report.
            result.ActualValue = path;
            // A null key only means the key is absent. Failures while opening it are caught by the
            // base class and reported as errors.
            result.IsMatched = key != null;
            result.Message = result.IsMatched ? "Registry key exists." : "Registry key does not exist.";

            return result;
        }
    }
}
