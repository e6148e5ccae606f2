/*
 * Plain data holder for an availability check: two flags, a pre-filter hit flag and an optional
 * reason.
 */
namespace UninstallRec.Models
{
    public class CheckUninstallAdAvailableResult
    {
        public bool IsAvailable { get; set; }
        public bool IsEnable { get; set; }
        public bool PreFilterHit { get; set; }
        public string? Reason { get; set; }
    }
}
