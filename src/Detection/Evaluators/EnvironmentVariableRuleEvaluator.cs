/*
 * Looks up the variable named by the rule's target in the process, user and machine scopes, in
 * that order. With an Exists or blank operator, being defined in any scope is enough. Otherwise
 * each defined value is compared with ExpectedValue through ValueMatcher, and the first scope that
 * satisfies the operator wins.
 */
using System;
using UninstallRec.Detection.Matching;
using UninstallRec.Models;

namespace UninstallRec.Detection.Evaluators
{
    internal sealed class EnvironmentVariableRuleEvaluator : BlacklistRuleEvaluatorBase
    {
        public EnvironmentVariableRuleEvaluator()
            : base("EnvironmentVariable")
        {
        }

        public override RuleMatchResult Evaluate(ClientBlacklistRuleOutput rule, DetectionContext context)
        {
            var result = CreateResult(rule);
            var name = NormalizeTarget(rule);

            if (string.IsNullOrWhiteSpace(name))
            {
                result.Message = "Environment variable name is empty.";
                return result;
            }

            var scopes = new[]
            {
                EnvironmentVariableTarget.Process,
                EnvironmentVariableTarget.User,
                EnvironmentVariableTarget.Machine
            };

            foreach (var scope in scopes)
            {
                var actualValue = Environment.GetEnvironmentVariable(name, scope);

                if (actualValue == null)
                {
                    // A variable not defined in a scope is skipped. If it is defined in no scope,
                    // the result is unmatched and ActualValue stays null.
                    continue;
                }

                // Overwritten for every scope where the variable is defined. On failure it
                // therefore shows the last such scope, for example "Machine=C:\Tools".
                result.ActualValue = scope.ToString() + "=" + actualValue;

                if (ValueMatcher.IsExistsOperator(rule.MatchOperator))
                {
                    result.IsMatched = true;
                    result.Message = "Environment variable exists.";
                    return result;
                }

                var matched = ValueMatcher.Match(
                    actualValue,
                    rule.MatchOperator,
                    rule.ExpectedValue,
                    rule.IgnoreCase,
                    out var message);

                // A value that does not match in one scope does not end the search; a later scope
                // may still match.
                if (matched)
                {
                    result.IsMatched = true;
                    result.Message = message;
                    return result;
                }
            }

            // When nothing matched, ValueMatcher's specific message is replaced by a general one.
            result.Message = ValueMatcher.IsExistsOperator(rule.MatchOperator)
                ? "Environment variable does not exist."
                : "Environment variable value does not match.";

            return result;
        }
    }
}
