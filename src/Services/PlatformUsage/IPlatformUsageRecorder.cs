/*
 * Usage recording: IsEnabled reports a flag, and TryRecord returns nothing, so callers get no
 * result back.
 */
using CYVITIX.Service.Base.Models;

namespace CYVITIX.Service.Base.Services.PlatformUsage;

public interface IPlatformUsageRecorder
{
    bool IsEnabled { get; }

    void TryRecord(PlatformUsageRecord record);
}
