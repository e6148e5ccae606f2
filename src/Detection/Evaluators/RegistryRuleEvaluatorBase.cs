using System;
using System.Linq;
using Microsoft.Win32;
using UninstallRec.Models;

namespace UninstallRec.Detection.Evaluators
{
    /// <summary>
    /// Shared by the registry evaluators: reads the rule's hive and view, opens the key at the
    /// expanded Target and hands it on, null when the key does not exist.
    /// </summary>
    internal abstract class RegistryRuleEvaluatorBase : BlacklistRuleEvaluatorBase
    {
        protected RegistryRuleEvaluatorBase(string ruleType)
            : base(ruleType)
        {
        }

        public override RuleMatchResult Evaluate(ClientBlacklistRuleOutput rule, DetectionContext context)
        {
            var path = NormalizeTarget(rule);

            // A blank path is refused before any registry access.
            if (string.IsNullOrWhiteSpace(path))
            {
                // Fail gives a non-match with a message, not an error. Only an exception during
                // the read becomes an Error.
                return Fail(rule, "Registry key path is empty.");
            }

            if (!TryParseHive(rule.RegistryHive, out var hive))
            {
                return Fail(rule, "Unknown registry hive: " + rule.RegistryHive);
            }

            if (!TryParseView(rule.RegistryView, out var view))
            {
                return Fail(rule, "Unknown registry view: " + rule.RegistryView);
            }

            // The try also covers EvaluateKey, so an exception from a subclass's read becomes an
            // Error result too.
            try
            {
                // Both keys are disposed once EvaluateKey returns, so a subclass must not keep the
                // key.
                using var baseKey = RegistryKey.OpenBaseKey(hive, view);
                using var key = baseKey.OpenSubKey(path);
                return EvaluateKey(rule, path, key);
            }
            catch (Exception ex)
            {
                return Error(rule, "Registry read failed.", ex);
            }
        }

        protected abstract RuleMatchResult EvaluateKey(ClientBlacklistRuleOutput rule, string path, RegistryKey? key);

        private static bool TryParseHive(string? name, out RegistryHive hive)
        {
            var text = name?.Trim() ?? string.Empty;
            // Set first so the out value is defined on every path.
            hive = RegistryHive.LocalMachine;

            // An empty hive means HKLM, where most software registers itself.
            if (text.Length == 0
                || string.Equals(text, "HKEY_LOCAL_MACHINE", StringComparison.OrdinalIgnoreCase)
                || string.Equals(text, "HKLM", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (string.Equals(text, "HKEY_CURRENT_USER", StringComparison.OrdinalIgnoreCase)
                || string.Equals(text, "HKCU", StringComparison.OrdinalIgnoreCase))
            {
                hive = RegistryHive.CurrentUser;
                return true;
            }

            // Other hives are taken only by their RegistryHive member name, ignoring case. Only
            // the long and short forms of HKLM and HKCU are accepted as aliases.
            return TryParseName(text, out hive);
        }

        private static bool TryParseView(string? name, out RegistryView view)
        {
            var text = name?.Trim() ?? string.Empty;
            view = RegistryView.Default;
            // An empty view means RegistryView.Default.
            return text.Length == 0 || TryParseName(text, out view);
        }

        private static bool TryParseName<T>(string text, out T value)
            where T : struct, Enum
        {
            // Only the enum's names are taken; Enum.TryParse would also take numbers.
            var name = Enum.GetNames(typeof(T)).FirstOrDefault(x => string.Equals(x, text, StringComparison.OrdinalIgnoreCase));
            // The name comes from Enum.GetNames, so Enum.Parse cannot fail here.
            value = name == null ? default : (T)Enum.Parse(typeof(T), name);
            return name != null;
        }
    }
}
