/*
 * Recorder that reports itself disabled and discards every record.
 */
using CYVITIX.Service.Base.Models;

namespace CYVITIX.Service.Base.Services.PlatformUsage;

public sealed class NullPlatformUsageRecorder : IPlatformUsageRecorder
{
    public bool IsEnabled => false;

    public void TryRecord(PlatformUsageRecord record)
    {
    }
}
