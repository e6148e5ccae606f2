/*
 * Reply to a recommendation request: an assigned flag, an optional recommendation and a reason.
 */
using UninstallRec.Plugin.Abstractions;

namespace UninstallRec.Models
{
    public class ClientPluginRecommendationOutput
    {
        public bool Assigned { get; set; }
        public PluginRecommendationInfo? Recommendation { get; set; }
        public string Reason { get; set; } = string.Empty;
    }
}
