/*
 * Action key strings grouped as constants, where each value equals its constant's name.
 */
namespace CYVITIX.Service.Base.Constants;

public static class PlatformActionKeys
{
    /// <summary>
    /// Because each value matches its constant name, renaming a constant without changing its
    /// string makes nameof and the value differ.
    /// </summary>
    public const string ViewCallLog = "ViewCallLog";

    public const string ViewAnalytics = "ViewAnalytics";

    public const string ViewInsights = "ViewInsights";

    public const string ReadRecording = "ReadRecording";

    public const string NonRpClientToken = "NonRpClientToken";

    public const string NonRpApiAccess = "NonRpApiAccess";

    public const string TeamExternalDivert = "TeamExternalDivert";

    public const string SFSyncFailed = "SFSyncFailed";

    public const string SummaryGetFailed = "SummaryGetFailed";

    public const string CallFailed = "CallFailed";
}
