/*
 * Checks whether the directory named by the rule's target exists, after optional environment
 * expansion. MatchOperator and ExpectedValue are not consulted.
 */
using System.IO;
using UninstallRec.Models;

namespace UninstallRec.Detection.Evaluators
{
    internal sealed class DirectoryExistsRuleEvaluator : BlacklistRuleEvaluatorBase
    {
        public DirectoryExistsRuleEvaluator()
            : base("DirectoryExists")
        {
        }

        public override RuleMatchResult Evaluate(ClientBlacklistRuleOutput rule, DetectionContext context)
        {
            var result = CreateResult(rule);
            var path = NormalizeTarget(rule);
            // The expanded path is recorded even when it is empty or missing, so the result shows
            // exactly what was checked.
            result.ActualValue = path;

            if (string.IsNullOrWhiteSpace(path))
            {
                result.Message = "Directory path is empty.";
                return result;
            }

            // Directory.Exists returns false instead of throwing for invalid paths or denied
            // access, so those cases read as "does not exist".
            result.IsMatched = Directory.Exists(path);
            result.Message = result.IsMatched ? "Directory exists." : "Directory does not exist.";

            return result;
        }
    }
}
