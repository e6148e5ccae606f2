using System;
using Microsoft.Win32;
using UninstallRec.Detection.Matching;
using UninstallRec.Models;

namespace UninstallRec.Detection.Evaluators
{
    /// <summary>
    /// Reads ValueName from the key, an empty name meaning the key's default value, and compares
    /// its text with ExpectedValue.
    /// </summary>
    internal sealed class RegistryValueRuleEvaluator : RegistryRuleEvaluatorBase
    {
        public RegistryValueRuleEvaluator()
            : base("RegistryValue")
        {
        }

        protected override RuleMatchResult EvaluateKey(ClientBlacklistRuleOutput rule, string path, RegistryKey? key)
        {
            if (key == null)
            {
                return Fail(rule, "Registry key does not exist.");
            }

            var value = key.GetValue(rule.ValueName ?? string.Empty);

            if (value == null)
            {
                return Fail(rule, "Registry value does not exist.");
            }

            var result = CreateResult(rule);
            // Converted as DetectionContext reads DisplayName, so numbers compare as their text.
            result.ActualValue = Convert.ToString(value);

            if (ValueMatcher.IsExistsOperator(rule.MatchOperator))
            {
                result.IsMatched = true;
                result.Message = "Registry value exists.";
                return result;
            }

            result.IsMatched = ValueMatcher.Match(
                result.ActualValue,
                rule.MatchOperator,
                rule.ExpectedValue,
                rule.IgnoreCase,
                out var message);
            result.Message = message;

            return result;
        }
    }
}
