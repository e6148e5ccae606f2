/*
 * Checks whether the file named by the rule's target exists, after optional environment expansion.
 * The operator and expected value are ignored.
 */
using System.IO;
using UninstallRec.Models;

namespace UninstallRec.Detection.Evaluators
{
    internal sealed class FileExistsRuleEvaluator : BlacklistRuleEvaluatorBase
    {
        public FileExistsRuleEvaluator()
            : base("FileExists")
        {
        }

        public override RuleMatchResult Evaluate(ClientBlacklistRuleOutput rule, DetectionContext context)
        {
            var result = CreateResult(rule);
            var path = NormalizeTarget(rule);
            result.ActualValue = path;

            if (string.IsNullOrWhiteSpace(path))
            {
                result.Message = "File path is empty.";
                return result;
            }

            // File.Exists returns false, not an exception, for a directory path, an invalid path
            // or denied access.
            result.IsMatched = File.Exists(path);
            result.Message = result.IsMatched ? "File exists." : "File does not exist.";

            return result;
        }
    }
}
