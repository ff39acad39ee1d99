/*
 * Call status strings in lower case, with a hyphen where a status has two words.
 */
namespace CYVITIX.Service.Base.Constants;

public static class TwilioCallStatuses
{
    /// <summary>
    /// These are plain lower-case strings, so an ordinal comparison with a differently cased status
    /// such as "Completed" would not match.
    /// </summary>
    public const string Created = "created";
    public const string InProgress = "in-progress";
    public const string NoAnswer = "no-answer";
    public const string Queued = "queued";
    public const string Paused = "paused";
    public const string Ringing = "ringing";
    public const string Canceled = "canceled";
    public const string Completed = "completed";
    public const string Busy = "busy";
    public const string Failed = "failed";
    public const string Initiated = "initiated";
    public const string Voicemail = "voicemail";
    public const string Diverted = "diverted";
}
