/*
 * Holds the result of publishing a smart profile: profile and report ids, a timestamp, status
 * text, an error message and config steps.
 */
using System;

namespace BRITEZA.PlatformControl.Models
{
    public class PublishSmartProfileResponse
    {
        public int? Profile { get; set; }
        public int? Report { get; set; }
        public long? Timestamp { get; set; }
        /// <summary>succeeded / failed</summary>
        public string? Status { get; set; }
        public string? ErrorMessage { get; set; }
        public ConfigSteps? Config { get; set; }

        /// <summary>
        /// Status is compared ignoring case, so capitalization differences in the returned status
        /// text do not change the result.
        /// </summary>
        public bool IsSuccess => string.Equals(Status, ha.ir.bv(), StringComparison.OrdinalIgnoreCase);
    }
}
