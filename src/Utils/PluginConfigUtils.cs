/*
 * Copies a recommendation's installer URL and arguments into its ConfigJson as a compact JSON
 * object, keeping the object's existing fields.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UninstallRec.Plugin.Abstractions;

namespace UninstallRec.Utils
{
    internal static class PluginConfigUtils
    {
        public static void MergeInstallerFieldsIntoConfigJson(PluginRecommendationInfo recommendation)
        {
            if (recommendation == null)
            {
                return;
            }

            JObject configObject = ParseConfigJson(recommendation.ConfigJson);
            // Existing installerFileUrl or installerArgs keys are overwritten, and null values are
            // stored as empty strings.
            configObject["installerFileUrl"] = recommendation.InstallerFileUrl ?? string.Empty;
            configObject["installerArgs"] = recommendation.InstallerArgs ?? string.Empty;
            recommendation.ConfigJson = configObject.ToString(Formatting.None);
        }

        private static JObject ParseConfigJson(string configJson)
        {
            if (string.IsNullOrWhiteSpace(configJson))
            {
                return new JObject();
            }

            try
            {
                if (JToken.Parse(configJson) is JObject configObject)
                {
                    return configObject;
                }

                // Valid JSON that is not an object and unparsable text are both kept as a string
                // under rawConfigJson, so "[1]" becomes
                // {"rawConfigJson":"[1]","installerFileUrl":...,"installerArgs":...}.
                return new JObject
                {
                    ["rawConfigJson"] = configJson
                };
            }
            catch
            {
                return new JObject
                {
                    ["rawConfigJson"] = configJson
                };
            }
        }
    }
}
