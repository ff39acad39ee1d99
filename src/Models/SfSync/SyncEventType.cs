/*
 * Sync event kinds with explicit values 0 to 3, so CallCompleted is the default.
 */
namespace CYVITIX.Service.Base.Models.SfSync;

public enum SyncEventType
{
    CallCompleted = 0,
    AiSummaryProcessed = 1,
    BookmarksProcessed = 2,
    CallWrapUpProcessed = 3
}
