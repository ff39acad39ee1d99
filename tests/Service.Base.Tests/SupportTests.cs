/*
 * Covers several small helpers, each in its own test with no shared state: the activity tag added
 * by the telemetry processor and the API version of an assembly loaded from bytes. It also covers
 * a nullable DateTime JSON converter that normalises to UTC, Redis key building, and the call sync
 * readiness flags with the message built from a sync state.
 */
using System.Diagnostics;
using System.Text.Json;
using CYVITIX.Service.Base.Converters;
using CYVITIX.Service.Base.Models.SfSync;
using CYVITIX.Service.Base.Services.Redis;
using CYVITIX.Service.Base.Services.Server;
using CYVITIX.Service.Base.Services.Telemetry;

namespace CYVITIX.Service.Base.Tests;

public class SupportTests
{
    /// <summary>
    /// Empty type used only so that its short name, CampaignInfo, appears in the built Redis keys.
    /// </summary>
    private sealed class CampaignInfo
    {
    }

    [Fact]
    public void TelemetryProcessor_tags_finished_activities_with_the_assembly_name()
    {
        using var activity = new Activity("call").Start();
        new TelemetryProcessor().OnEnd(activity);
        // The expected name falls back to "CYVITIX.Service" when there is no entry assembly.
        Assert.Equal(System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? "CYVITIX.Service", activity.GetTagItem("AssemblyName"));
    }

    [Fact]
    public void GetApiVersion_gives_v1_for_an_assembly_without_a_file()
    {
        // Loading the test assembly from a byte array yields an assembly with an empty Location,
        // and that case is expected to give "v1".
        var inMemory = System.Reflection.Assembly.Load(File.ReadAllBytes(typeof(SupportTests).Assembly.Location));
        Assert.Equal("v1", ServerUtils.GetApiVersion(inMemory));
    }

    [Fact]
    public void UtcNullableDateTimeConverter_reads_and_writes_utc()
    {
        var options = new JsonSerializerOptions { Converters = { new UtcNullableDateTimeConverter() } };
        // A value with no offset is taken as UTC without shifting, so 10:00 stays 10:00. A value
        // with +02:00 is converted, giving 08:00.
        var unspecified = JsonSerializer.Deserialize<DateTime?>("\"2024-01-01T10:00:00\"", options)!.Value;
        Assert.Equal((DateTimeKind.Utc, 10), (unspecified.Kind, unspecified.Hour));
        var offset = JsonSerializer.Deserialize<DateTime?>("\"2024-01-01T10:00:00+02:00\"", options)!.Value;
        Assert.Equal((DateTimeKind.Utc, 8), (offset.Kind, offset.Hour));
        Assert.Null(JsonSerializer.Deserialize<DateTime?>("null", options));

        // A value of unspecified kind is written with a Z suffix and its hour unchanged.
        Assert.Equal("\"2024-01-01T10:00:00Z\"", JsonSerializer.Serialize<DateTime?>(new DateTime(2024, 1, 1, 10, 0, 0), options));
        Assert.Equal("null", JsonSerializer.Serialize<DateTime?>(null, options));
    }

    [Fact]
    public void RedisHelper_builds_type_and_tenant_keys()
    {
        Assert.Equal("CampaignInfo", RedisHelper.BuildKey<CampaignInfo>());
        // Segments are joined with dots, and the tenant overloads put the tenant before the type
        // name.
        Assert.Equal("CampaignInfo.view.1", RedisHelper.BuildKey<CampaignInfo>(new[] { "view", "1" }));
        Assert.Equal("TenantA.CampaignInfo.1", RedisHelper.BuildKey<CampaignInfo>("TenantA", "1"));
        Assert.Equal("TenantA.CampaignInfo.view.1", RedisHelper.BuildKey<CampaignInfo>("TenantA", "view", "1"));
        Assert.Equal("TenantRoute.ProcessMessage", RedisHelper.BuildKey("TenantRoute", "ProcessMessage"));
    }

    [Fact]
    public void Sync_readiness_flags_and_request_message()
    {
        // With the call and AI summary done but bookmarks pending, the state is not ready until
        // BookmarksApplicable is cleared. Without call completion it is not ready either.
        var flags = new SyncReadinessFlags { IsCallCompleted = true, IsAiSummaryProcessed = true };
        Assert.False(flags.IsReadyForSync);
        flags.BookmarksApplicable = false;
        Assert.True(flags.IsReadyForSync);
        Assert.False(new SyncReadinessFlags { IsAiSummaryProcessed = true, IsBookmarksProcessed = true }.IsReadyForSync);

        var completed = new SyncReadinessFlags();
        completed.SetAllCompleted();
        Assert.True(completed.IsReadyForSync);

        var noDependents = new SyncReadinessFlags();
        // SetNoDependentProcesses still leaves call completion required.
        noDependents.SetNoDependentProcesses();
        Assert.False(noDependents.IsReadyForSync);
        noDependents.IsCallCompleted = true;
        Assert.True(noDependents.IsReadyForSync);

        var state = new CallSyncState { CallRecordId = "call-1", TenantCode = "acme", UserId = "user-1", UpdateCount = 3, Flags = completed };
        // The message copies the identifiers and maps UpdateCount to AggregatedEventCount. It
        // shares the payload and flags by reference and gets a new Id on every call.
        var message = state.ToSyncRequestMessage();
        Assert.Equal(("call-1", "acme", "user-1", 3, state.CreatedAt), (message.CallRecordId, message.TenantCode, message.UserId, message.AggregatedEventCount, message.CreatedAt));
        Assert.Same(state.AccumulatedPayload, message.SyncPayload);
        Assert.Same(completed, message.ReadinessFlags);
        Assert.NotEqual(message.Id, state.ToSyncRequestMessage().Id);
    }
}
