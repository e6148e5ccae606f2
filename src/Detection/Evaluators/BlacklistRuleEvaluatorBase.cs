/*
 * Base for rule evaluators. Each subclass passes the rule type string it handles. CanEvaluate
 * compares a rule's type to that string ignoring case, and SoftwareInstallDetector uses this to
 * pick an evaluator. The static helpers build results from the rule's own fields and expand
 * environment variables in the target when the rule asks for it.
 */
using System;
using UninstallRec.Models;

namespace UninstallRec.Detection.Evaluators
{
    internal abstract class BlacklistRuleEvaluatorBase : IBlacklistRuleEvaluator
    {
        protected BlacklistRuleEvaluatorBase(string ruleType)
        {
            RuleType = ruleType;
        }

        protected string RuleType { get; }

        public bool CanEvaluate(string? ruleType)
        {
            // A null rule type never equals the non-null type of a subclass, so a rule without a
            // type finds no evaluator.
            return string.Equals(ruleType, RuleType, StringComparison.OrdinalIgnoreCase);
        }

        public abstract RuleMatchResult Evaluate(ClientBlacklistRuleOutput rule, DetectionContext context);

        protected static RuleMatchResult CreateResult(ClientBlacklistRuleOutput rule)
        {
            return RuleMatchResult.FromRule(rule);
        }

        protected static RuleMatchResult Fail(ClientBlacklistRuleOutput rule, string message)
        {
            var result = CreateResult(rule);
            result.Message = message;
            return result;
        }

        /// <summary>
        /// Only the exception message is kept, and IsMatched stays false.
        /// </summary>
        protected static RuleMatchResult Error(ClientBlacklistRuleOutput rule, string message, Exception ex)
        {
            var result = CreateResult(rule);
            result.Message = message;
            result.Error = ex.Message;
            return result;
        }

        protected static string NormalizeTarget(ClientBlacklistRuleOutput rule)
        {
            var target = rule.Target ?? string.Empty;

            if (!rule.ExpandEnvironment)
            {
                return target;
            }

            // For example, "%ProgramFiles%\App" expands to the real folder path. Undefined
            // variables are left as written.
            return Environment.ExpandEnvironmentVariables(target);
        }
    }
}
