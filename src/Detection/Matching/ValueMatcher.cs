/*
 * Compares a string with an expected value using one of four operators: Exists, Equals, Contains
 * or Regex. It returns a boolean and a readable message. NormalizeOperator maps any letter case of
 * the known names to one spelling and maps blank to Exists; Match then branches on the normalized
 * name. The ignoreCase flag chooses case sensitivity, and every comparison is ordinal or
 * culture-invariant.
 */
using System;
using System.Text.RegularExpressions;

namespace UninstallRec.Detection.Matching
{
    public static class ValueMatcher
    {
        /// <summary>
        /// Limits each regex evaluation to one second. A slower pattern throws a timeout exception,
        /// which Match catches and reports as a failed match.
        /// </summary>
        private static readonly TimeSpan RegexTimeout = TimeSpan.FromSeconds(1);

        public static bool IsExistsOperator(string? matchOperator)
        {
            // Only a blank value or the exact word Exists, in any letter case, counts here.
            return string.IsNullOrWhiteSpace(matchOperator)
                || string.Equals(matchOperator, "Exists", StringComparison.OrdinalIgnoreCase);
        }

        public static string NormalizeOperator(string? matchOperator)
        {
            if (string.IsNullOrWhiteSpace(matchOperator))
            {
                return "Exists";
            }

            if (string.Equals(matchOperator, "Equals", StringComparison.OrdinalIgnoreCase))
            {
                return "Equals";
            }

            if (string.Equals(matchOperator, "Contains", StringComparison.OrdinalIgnoreCase))
            {
                return "Contains";
            }

            if (string.Equals(matchOperator, "Regex", StringComparison.OrdinalIgnoreCase))
            {
                return "Regex";
            }

            if (string.Equals(matchOperator, "Exists", StringComparison.OrdinalIgnoreCase))
            {
                return "Exists";
            }

            // Unknown operators come back trimmed, so Match reports them as unsupported. A padded
            // known name also falls through to this line: " equals " becomes "equals", and Match
            // compares it ignoring case, so it still takes the Equals branch.
            return matchOperator.Trim();
        }

        public static bool Match(
            string? actualValue,
            string? matchOperator,
            string? expectedValue,
            bool ignoreCase,
            out string message)
        {
            // Nulls become empty strings for comparison. Exists still tests the original
            // actualValue, so an empty string counts as present and null as absent.
            var actual = actualValue ?? string.Empty;
            var expected = expectedValue ?? string.Empty;
            var normalizedOperator = NormalizeOperator(matchOperator);
            var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;

            if (string.Equals(normalizedOperator, "Exists", StringComparison.OrdinalIgnoreCase))
            {
                message = "Value exists.";
                return actualValue != null;
            }

            if (string.Equals(normalizedOperator, "Equals", StringComparison.OrdinalIgnoreCase))
            {
                // If both values are null, "" is compared with "" and the values are equal.
                var matched = string.Equals(actual, expected, comparison);
                message = matched ? "Value equals expected value." : "Value does not equal expected value.";
                return matched;
            }

            if (string.Equals(normalizedOperator, "Contains", StringComparison.OrdinalIgnoreCase))
            {
                // IndexOf finds an empty string in every value, so without this check Contains
                // would match everything.
                if (string.IsNullOrEmpty(expected))
                {
                    message = "Contains operator requires ExpectedValue.";
                    return false;
                }

                var matched = actual.IndexOf(expected, comparison) >= 0;
                message = matched ? "Value contains expected value." : "Value does not contain expected value.";
                return matched;
            }

            if (string.Equals(normalizedOperator, "Regex", StringComparison.OrdinalIgnoreCase))
            {
                if (string.IsNullOrEmpty(expected))
                {
                    message = "Regex operator requires ExpectedValue.";
                    return false;
                }

                // CultureInvariant makes IgnoreCase folding independent of the current culture.
                var options = RegexOptions.CultureInvariant;

                if (ignoreCase)
                {
                    options |= RegexOptions.IgnoreCase;
                }

                try
                {
                    // IsMatch searches anywhere in the value unless the pattern is anchored, so
                    // "foo" matches "xfooy". An invalid pattern throws and, like a timeout, ends
                    // as false with the error text in the message.
                    var matched = Regex.IsMatch(actual, expected, options, RegexTimeout);
                    message = matched ? "Value matches regex." : "Value does not match regex.";
                    return matched;
                }
                catch (Exception ex)
                {
                    message = "Regex evaluation failed: " + ex.Message;
                    return false;
                }
            }

            message = "Unsupported match operator: " + normalizedOperator;
            return false;
        }
    }
}
