/*
 * Plain data holders: a tenant's client id and API key pair, a success count with the last success
 * time, and one transcript segment with its text, speaker, source, timing, confidence and final
 * flag.
 */
using System;

namespace CYVITIX.Service.Base.Models
{
    public class TenantApiKey
    {
        public string ClientId { get; set; }
        public string ApiKey { get; set; }
    }

    public class TenantStatistics
    {
        public DateTime LastSuccessfulResponseTime { get; set; }
        public int NumberofRequestsCompletedSuccessfully { get; set; }
    }

    public class TranscriptSegment
    {
        /// <summary>
        /// Each new segment gets a fresh GUID string as its id unless one is assigned.
        /// </summary>
        public string Id { get; set; } = $"{Guid.NewGuid()}";
        public string Transcript { get; set; } = string.Empty;
        public string SpeakerName { get; set; } = string.Empty;
        public string SpeakerType { get; set; } = string.Empty;
        public string Source { get; set; } = string.Empty;
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
        public double Confidence { get; set; }
        public bool IsFinal { get; set; }
        public DateTime CreatedDate { get; set; } = DateTime.UtcNow;
    }
}
