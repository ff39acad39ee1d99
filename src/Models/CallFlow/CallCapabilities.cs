namespace CYVITIX.Service.Base.Models.CallFlow;

/// <summary>
/// All feature flags default to false, so a freshly built instance has every capability off until
/// it is resolved.
/// </summary>
public class CallCapabilities
{
    public bool BookmarkOverflowNotificationSentAlready { get; set; }
    public string LanguageCode { get; set; }
    public bool QuestionDetectionEnabled { get; set; }
    public bool FormFillingEnabled { get; set; }
    public bool AIBookmarkDetectionEnabled { get; set; }
    public bool CallRecordingEnabled { get; set; }
    public bool CallListeningEnabled { get; set; }
    public bool CallAISummaryEnabled { get; set; }
    public bool ContextualAIFeaturesEnabled { get; set; }
    public bool SpeechToTextProcessingEnabled { get; set; }
    public bool AutomatedBookmarkingEnabled { get; set; }
    public bool ManualBookmarkingEnabled { get; set; }
    /// <summary>
    /// Budget of bookmarks still allowed on this call; it starts at 50 when no value is resolved.
    /// </summary>
    public int RemainingAllowedBookmark { get; set; } = 50;
    public bool RttEnabled { get; set; }
    public bool PCIDetectionEnabled { get; set; }
    public bool RealtimeSummaryEnabled { get; set; }
    public bool RealtimeSentimentEnabled { get; set; }
    public bool NextStepsEnabled { get; set; }
    public bool EngagementEnabled { get; set; }
    /// <summary>
    /// Set in UTC when the object is constructed, which is not necessarily when the capabilities
    /// were actually resolved.
    /// </summary>
    public DateTime ResolvedAtUtc { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Master switch: when false, recording, transcription, and AI processing are all disabled.
    /// Checked alongside CallListeningEnabled in Dialer EnableCallRecording() and TranscriptPipeline guard.
    /// Clone of CYVITIX.Flows.Dialer.Dto.Capabilities.Modules.RecordAndTranscriptCallsEnable.
    /// </summary>
    public bool RecordAndTranscriptCallsEnable { get; set; }

    /// <summary>
    /// Minimum call duration (seconds) for recording/transcription/AI processing.
    /// </summary>
    public int SkipCallDurationValue { get; set; }

    /// <summary>
    /// When false, the outbound Party leg is excluded from call recording and transcription.
    /// </summary>
    public bool PartyRecordAndTranscriptCallsEnabled { get; set; }

    /// <summary>
    /// When true, recording and transcription are paused while the call is on hold.
    /// </summary>
    public bool PauseRecordingAndTranscriptForCallsOnHold { get; set; }
}
