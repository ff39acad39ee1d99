/*
 * Tests platform usage tracking. The TrackPlatformUsage attribute records action key, path,
 * status, user, tenant and route-derived resource id. It records only for successful requests that
 * carry a tenant, and only while the recorder is enabled. PlatformFailureUsage.Record drops
 * records that lack a tenant or user.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using CYVITIX.Service.Base.Constants;
using CYVITIX.Service.Base.Decorators;
using CYVITIX.Service.Base.Models;
using CYVITIX.Service.Base.Services.Context;
using CYVITIX.Service.Base.Services.PlatformUsage;

namespace CYVITIX.Service.Base.Tests;

/// <summary>
/// Public so that controller discovery through AddApplicationPart finds it.
/// </summary>
[Route("usage")]
public class UsageController : ControllerBase
{
    /// <summary>
    /// ResourceIdRouteKey names the route value copied into ResourceId. The status query value lets
    /// the test choose the response code.
    /// </summary>
    [HttpGet("{id}")]
    [TrackPlatformUsage(PlatformActionKeys.ViewCallLog, ResourceIdRouteKey = "id")]
    public IActionResult Get(string id, int status = 200) => StatusCode(status);
}

public class PlatformUsageTests
{
    private sealed class RecordingRecorder : IPlatformUsageRecorder
    {
        /// <summary>
        /// TryRecord adds unconditionally, so a disabled recorder recording nothing shows that the
        /// caller checks IsEnabled.
        /// </summary>
        public bool IsEnabled { get; set; } = true;

        public List<PlatformUsageRecord> Records { get; } = [];

        public void TryRecord(PlatformUsageRecord record) => Records.Add(record);
    }

    [Fact]
    public async Task TrackPlatformUsage_records_successful_identified_requests_only()
    {
        var recorder = new RecordingRecorder();
        using var host = new HostBuilder()
            .ConfigureWebHost(web => web.UseTestServer()
                .ConfigureServices(services =>
                {
                    services.AddControllers().AddApplicationPart(typeof(UsageController).Assembly);
                    services.AddHttpContextAccessor();
                    services.AddScoped<IRequestData, RequestData>();
                    services.AddSingleton<IPlatformUsageRecorder>(recorder);
                })
                .Configure(app => app.UseRouting().UseEndpoints(endpoints => endpoints.MapControllers())))
            .Build();
        await host.StartAsync();
        var client = host.GetTestClient();

        // Always sends a user id; the tenant header is sent only when identified is true.
        async Task GetAsync(string path, bool identified = true)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            request.Headers.Add("X-Login-UserId", "user-1");
            if (identified)
                request.Headers.Add("X-Tenant-Code", "acme");
            (await client.SendAsync(request)).Dispose();
        }

        await GetAsync("/usage/42");
        var record = Assert.Single(recorder.Records);
        // RouteTemplate is expected to hold the request path "/usage/42", and ResourceId the "id"
        // route value "42".
        Assert.Equal((PlatformActionKeys.ViewCallLog, "/usage/42", 200, "user-1", "acme", "42"),
            (record.ActionKey, record.RouteTemplate, record.StatusCode, record.UserId, record.TenantCode, record.ResourceId));

        // None of these three requests may add a record: a 404, a request without a tenant, and
        // one made while the recorder is disabled.
        await GetAsync("/usage/42?status=404");
        await GetAsync("/usage/42", identified: false);
        recorder.IsEnabled = false;
        await GetAsync("/usage/42");
        Assert.Single(recorder.Records);
    }

    [Fact]
    public void PlatformFailureUsage_drops_incomplete_records()
    {
        var recorder = new RecordingRecorder();
        // A whitespace user and an empty tenant are both dropped. The third call goes to a
        // different recorder with null resource and route, and must not add here.
        PlatformFailureUsage.Record(recorder, PlatformActionKeys.CallFailed, "acme", " ", "call-1", "/calls");
        PlatformFailureUsage.Record(recorder, PlatformActionKeys.CallFailed, "", "user-1", "call-1", "/calls");
        PlatformFailureUsage.Record(new NullPlatformUsageRecorder(), PlatformActionKeys.CallFailed, "acme", "user-1", null, null);
        PlatformFailureUsage.Record(recorder, PlatformActionKeys.CallFailed, "acme", "user-1", "call-1", "/calls");

        var record = Assert.Single(recorder.Records);
        // The kept failure record carries StatusCode 200.
        Assert.Equal(("acme", "user-1", "call-1", 200), (record.TenantCode, record.UserId, record.ResourceId, record.StatusCode));
    }
}
