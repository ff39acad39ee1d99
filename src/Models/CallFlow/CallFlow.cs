namespace CYVITIX.Service.Base.Models.CallFlow;

/// <summary>
/// Per-call state shared by every leg of the call; ChildCalls and Metadata start out empty, never
/// null.
/// </summary>
public class CallFlow
{
    /// <summary>
    /// Parent Call SID
    /// </summary>
    public string? ParentCallSid { get; set; }

    /// <summary>
    /// Call record ID for this Call flow
    /// </summary>
    public string? CallRecordId { get; set; }

    /// <summary>
    /// Tenant code for this Call flow
    /// </summary>
    public string? TenantCode { get; set; }

    /// <summary>
    /// Parent Call Status
    /// </summary>
    public string? ParentCallStatus { get; set; }

    /// <summary>
    /// From number for the call
    /// </summary>
    public string? FromNumber { get; set; }

    /// <summary>
    /// To number for the call
    /// </summary>
    public string? ToNumber { get; set; }

    /// <summary>
    /// Team ID associated with the call
    /// </summary>
    public string? TeamId { get; set; }

    /// <summary>
    /// User ID associated with the call
    /// </summary>
    public string? UserId { get; set; }

    /// <summary>
    /// Hunt group ID associated with the call
    /// </summary>
    public string? HuntGroupId { get; set; }

    /// <summary>
    /// Campaign id for outbound auto/progressive dial calls (CampaignId convention),
    /// null otherwise. Carried on every leg so the agent sees outcome buttons without
    /// deriving the campaign from party composition.
    /// </summary>
    public string? CampaignId { get; set; }

    /// <summary>
    /// Referenced RouteId.
    /// </summary>
    public string? RouteCode { get; set; }

    /// <summary>
    /// Target path type (agent/queue/number) for outbound diagnostics.
    /// </summary>
    public string? RoutingTargetType { get; set; }

    /// <summary>
    /// Target path id (agent id/queue id/number id) for outbound diagnostics.
    /// </summary>
    public string? RoutingTargetId { get; set; }

    /// <summary>
    /// Ordered sequence of outbound hops for diagnostics and callback mapping.
    /// </summary>
    public List<CallRouteHop>? RoutePath { get; set; }

    /// <summary>
    /// Last allocated CallSequenceNo in the child-call chain (unique per CallFlow).
    /// </summary>
    public int LastCallSequnceNo { get; set; }

    /// <summary>
    /// Date and Time when the call was created
    /// </summary>
    public string? CreatedOn { get; set; }

    /// <summary>
    /// Inbound or Outbound
    /// </summary>
    public string? CallDirection { get; set; }

    /// <summary>
    /// Call disposition (Close, Fail, Voicemail, etc.)
    /// </summary>
    public string? CallDisposition { get; set; }

    /// <summary>
    /// Stores immediate error message/description when call failed (404/401/noMatch route etc.)
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Name of the customer (callee) stored for call history and analytics
    /// </summary>
    public string? CustomerName { get; set; }

    /// <summary>
    /// Name of the agent (caller) stored for call history and analytics
    /// </summary>
    public string? AgentName { get; set; }

    /// <summary>
    /// Communication medium for the call.
    /// Values:
    /// - OnlineCall: Browser/Web-based phone call via WebRTC (was "Phone")
    /// - Phone/OfflineCall: Mobile app call via PSTN relay (formerly "MicaCall")
    /// - ExtensionSoftphone: Softphone extension call via PSTN relay
    /// - ChatSupport: Chat-based support
    /// </summary>
    public string? CallMedium { get; set; }

    /// <summary>
    /// Indicates if the customer has requested a callback (needs help).
    /// When true, this call flow should be prioritized in the callback queue.
    /// </summary>
    public bool IsNeedHelp { get; set; }

    /// <summary>
    /// Cached summary from the most recent CustomerOutcomeSubmitted event or AI-generated summary.
    /// Used as fallback when enriching CallNeedHelp payload if live summary is unavailable.
    /// </summary>
    public string? RecentSummary { get; set; }

    /// <summary>
    /// Cached display sentiment label from the most recent CustomerOutcomeSubmitted event
    /// (e.g. "Positive", "Negative", "Neutral"). Used as fallback in CallNeedHelp enrichment.
    /// </summary>
    public string? RecentSentiment { get; set; }

    /// <summary>
    /// Cached numeric sentiment score from the most recent CustomerOutcomeSubmitted event.
    /// Used as fallback in CallNeedHelp enrichment and CallBubble denial detection.
    /// </summary>
    public double RecentSentimentScore { get; set; }

    /// <summary>
    /// Scratch space for try-action flow: stores SF currentContext overrides
    /// and template-mapping results from enrich-transcribe-step callbacks.
    /// Keys used: "sfPath", "sfQuery", "calleeMapping", "edgeFilters".
    /// </summary>
    public Dictionary<string, object?> Metadata { get; set; } = new();

    /// <summary>
    /// One entry for each leg. CallSequenceNo values are handed out from LastCallSequnceNo.
    /// </summary>
    public List<ChildCall> ChildCalls { get; set; } = new();

    /// <summary>
    /// Resolved at call-start against the authenticated platform so recording and telemetry
    /// pipelines can skip the <c>/build-capabilities</c> round trip on their happy path.
    /// </summary>
    public CallCapabilities? Capabilities { get; set; }

    #region Methods and Utility

    /// <summary>
    /// Uses ChildCalls?.Count so a deserialised flow whose list is null still renders, with an
    /// empty count.
    /// </summary>
    public override string ToString()
    {
        return $"CallFlow-> ParentSid: {ParentCallSid} , Sequence: {LastCallSequnceNo}, " +
               $"CallRecordId: {CallRecordId}, TenantCode: {TenantCode}, RouteCode: {RouteCode}, " +
               $"TeamId: {TeamId}, To: {ToNumber}, ChildCallsCount: {ChildCalls?.Count} CallMedium: {CallMedium}";
    }

    #endregion
}

/// <summary>
/// One outbound hop. Its place in RoutePath gives the order, and AtUtc may be null.
/// </summary>
public class CallRouteHop
{
    public string? Type { get; set; }
    public string? Id { get; set; }
    public string? Name { get; set; }
    public string? Kind { get; set; }
    public DateTime? AtUtc { get; set; }
}

/// <summary>
/// CallDuration is a plain int, and its unit is not fixed by this type.
/// </summary>
public class ChildCall
{
    public string? ChildCallSid { get; set; }
    public string? UserId { get; set; }
    public int CallSequenceNo { get; set; }
    public int CallDuration { get; set; }
    /// <summary>
    /// Starts as an empty list; events carry their own SequenceNumber, which sets their order.
    /// </summary>
    public List<FlowProgressEvent> ProgressEvents { get; set; } = new();
    public string? LastSipResponse { get; set; }
}

public class FlowProgressEvent
{
    public string? ProgressStatus { get; set; }
    public int SequenceNumber { get; set; }
    public string? Timestamp { get; set; }
    public string? SipResponseCode { get; set; }

    #region Methods and Utility

    /// <summary>
    /// Leaves out SipResponseCode.
    /// </summary>
    public override string ToString()
    {
        return $"FlowProgressEvent-> ProgressStatus: {ProgressStatus} , Timestamp: {Timestamp}, SequenceNumber: {SequenceNumber}";
    }

    #endregion
}
