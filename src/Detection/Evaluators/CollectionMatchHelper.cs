/*
 * Tests a rule against a list of names gathered by DetectionContext. It stops at the first name
 * that matches and returns that name with a message. The installed-software and process-name
 * evaluators both use it.
 */
using System;
using System.Collections.Generic;
using UninstallRec.Detection.Matching;
using UninstallRec.Models;

namespace UninstallRec.Detection.Evaluators
{
    internal static class CollectionMatchHelper
    {
        public static bool TryMatchAny(
            IEnumerable<string> candidates,
            ClientBlacklistRuleOutput rule,
            out string? actualValue,
            out string message)
        {
            actualValue = null;

            // The pattern is taken from ExpectedValue when that is set and from Target otherwise,
            // so a rule may carry the name in either field.
            var pattern = !string.IsNullOrWhiteSpace(rule.ExpectedValue)
                ? rule.ExpectedValue
                : rule.Target;

            if (string.IsNullOrWhiteSpace(pattern))
            {
                message = "Target or ExpectedValue is empty.";
                return false;
            }

            var normalizedOperator = ValueMatcher.NormalizeOperator(rule.MatchOperator);
            // A blank operator normalizes to Exists, and Exists is run as Equals here. For
            // example, a rule with no operator and Target "notepad.exe" matches the entry
            // "notepad.exe" exactly, with case handled as IgnoreCase says.
            var effectiveOperator = string.Equals(normalizedOperator, "Exists", StringComparison.OrdinalIgnoreCase)
                ? "Equals"
                : normalizedOperator;

            // A null sequence is treated as empty. The messages from candidates that fail are
            // overwritten below.
            foreach (var candidate in candidates ?? Array.Empty<string>())
            {
                if (ValueMatcher.Match(candidate, effectiveOperator, pattern, rule.IgnoreCase, out message))
                {
                    actualValue = candidate;
                    message = "Matched candidate: " + candidate;
                    return true;
                }
            }

            message = "No candidate matched pattern: " + pattern;
            return false;
        }
    }
}
