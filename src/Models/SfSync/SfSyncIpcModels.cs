namespace CYVITIX.Service.Base.Models.SfSync;

/// <summary>
/// Payload containing Salesforce Task data to be synchronized.
/// Maps 1:1 with Salesforce Task fields.
/// </summary>
public class SFSyncPayload
{
    /// <summary>
    /// Remote (Salesforce) User ID placed in the Task.
    /// </summary>
    public string UserId { get; set; } = string.Empty;

    /// <summary>
    /// Remote (Salesforce) Team ID placed in the Task.
    /// </summary>
    public string TeamId { get; set; } = string.Empty;

    /// <summary>
    /// Remote (Salesforce) CallRecord ID placed in the Task.
    /// </summary>
    public string CallRemoteId { get; set; } = string.Empty;

    // ==========================================
    // CORE CALL DATA (Salesforce Task Fields)
    // ==========================================

    /// <summary>
    /// Salesforce Task: CallDirection (Inbound/Outbound)
    /// </summary>
    public string CallDirection { get; set; } = string.Empty;

    /// <summary>
    /// Salesforce Task: CallStatus (Completed/Failed/etc.)
    /// </summary>
    public string CallStatus { get; set; } = string.Empty;

    /// <summary>
    /// Salesforce Task: CallOutcome (custom field for disposition)
    /// </summary>
    public string CallOutcome { get; set; } = string.Empty;

    /// <summary>
    /// Salesforce Task: CallMedium (standard Salesforce field)
    /// Values: "Phone", "MICA Phone", "Softphone", etc.
    /// </summary>
    public string CallMedium { get; set; } = string.Empty;

    /// <summary>
    /// Salesforce Task: ActivityType (custom field)
    /// Possible values: "Call", "Direct Transfer", "Cold Transfer", "Warm Transfer", "Blind Transfer"
    /// </summary>
    public string ActivityType { get; set; } = string.Empty;

    /// <summary>
    /// Salesforce Task: TransferType (custom field)
    /// </summary>
    public string TransferType { get; set; } = string.Empty;

    /// <summary>
    /// Salesforce Task: CallDurationInSeconds (custom field)
    /// </summary>
    public int CallDurationInSeconds { get; set; }

    /// <summary>
    /// Salesforce Task: CallStartTime (custom field)
    /// </summary>
    public DateTime? CallStartTime { get; set; }

    /// <summary>
    /// Salesforce Task: CheckListCompletionPercentage (custom field)
    /// </summary>
    public decimal? CheckListCompletionPercentage { get; set; }

    // ==========================================
    // CALLEE/CUSTOMER INFORMATION
    // ==========================================

    /// <summary>
    /// Salesforce Task: CalleeId (standard lookup field)
    /// </summary>
    public string CalleeId { get; set; } = string.Empty;

    /// <summary>
    /// Type of Callee: "Lead", "Contact", "Account"
    /// </summary>
    public string CalleeType { get; set; } = string.Empty;

    /// <summary>
    /// Local/Remote identifier for the Callee entity
    /// </summary>
    public string CalleeRemoteId { get; set; } = string.Empty;

    /// <summary>
    /// Salesforce Task: Phone (custom field - formatted with country code)
    /// </summary>
    public string CustomerPhone { get; set; } = string.Empty;

    /// <summary>
    /// Salesforce Task: CalleeName (custom field)
    /// </summary>
    public string CalleeName { get; set; } = string.Empty;

    // ==========================================
    // AGENT INFORMATION (for reference)
    // ==========================================

    /// <summary>
    /// Salesforce Task: AgentMobilePhone (formatted with country code)
    /// </summary>
    public string AgentPhone { get; set; } = string.Empty;

    /// <summary>
    /// Salesforce Task: AgentEmail (custom field)
    /// </summary>
    public string AgentEmail { get; set; } = string.Empty;

    /// <summary>
    /// Salesforce Task: AgentSalesforceId (custom field)
    /// </summary>
    public string AgentSalesforceId { get; set; } = string.Empty;

    /// <summary>
    /// Salesforce Task: AgentName (custom field)
    /// </summary>
    public string AgentDisplayName { get; set; } = string.Empty;

    // ==========================================
    // MEDIA & DETAILS
    // ==========================================

    /// <summary>
    /// Salesforce Task: CallDetailsUrl (custom field)
    /// Link to the call details page
    /// </summary>
    public string CallDetailsUrl { get; set; } = string.Empty;

    /// <summary>
    /// Salesforce Task: RecordingUrl (custom field)
    /// Link to call recording file
    /// </summary>
    public string RecordingUrl { get; set; } = string.Empty;

    // ==========================================
    // AI ANALYSIS
    // ==========================================

    /// <summary>
    /// Salesforce Task: ConversationSummary (custom field)
    /// </summary>
    public string ConversationSummary { get; set; } = string.Empty;

    /// <summary>
    /// Salesforce Task: Sentiment (custom field)
    /// Values: Positive, Negative, Neutral
    /// </summary>
    public string Sentiment { get; set; } = string.Empty;

    /// <summary>
    /// Salesforce Task: CoachingTips (custom field)
    /// </summary>
    public string CoachingTips { get; set; } = string.Empty;

    /// <summary>
    /// Salesforce Task: LeadingTopics (custom field, joined with "; ")
    /// </summary>
    public string LeadingTopics { get; set; } = string.Empty;

    /// <summary>
    /// Salesforce Task: Note (custom field)
    /// Manual notes added by agent during call
    /// </summary>
    public string Note { get; set; } = string.Empty;

    /// <summary>
    /// Salesforce Task: ExistingTaskRemoteId (custom field)
    /// For transfers, references the original call's Task ID
    /// </summary>
    public string ExistingTaskRemoteId { get; set; } = string.Empty;

    // ==========================================
    // MULTI-LEG CALL FIELDS
    // ==========================================

    /// <summary>
    /// Flag indicating if this is an agent-to-agent consultation call.
    /// Used for cancelled transfers to highlight that they were consultation calls, not failed calls.
    /// </summary>
    public bool IsAgentToAgent { get; set; }

    /// <summary>
    /// Flag indicating if this was a conference call with multiple participants.
    /// </summary>
    public bool IsConferenceCall { get; set; }

    /// <summary>
    /// List of bookmarks to sync to Salesforce.
    /// </summary>
    public List<SFBookmarkPayload> Bookmarks { get; set; } = new();

    /// <summary>The checklist "key" (concatenated bookmark names), or empty if no checklist found.</summary>
    public string CheckListName { get; set; } = string.Empty;
}

/// <summary>
/// Represents a bookmark/action for Salesforce synchronization.
/// </summary>
public class SFBookmarkPayload
{
    /// <summary>
    /// Local database ID of the bookmark.
    /// </summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// Salesforce Task ID for this bookmark (child Activity).
    /// </summary>
    public string RemoteId { get; set; } = string.Empty;

    /// <summary>
    /// Type of activity (e.g., "Call", "Email", "Meeting", etc.)
    /// </summary>
    public string Type { get; set; } = string.Empty;

    /// <summary>
    /// Transcription text associated with this bookmark/action item.
    /// Used for Salesforce RecordingTranscriptionItem sync.
    /// </summary>
    public string TranscriptionJson { get; set; } = string.Empty;

    // --- Selected bookmark column fields ---

    /// <summary>Salesforce record ID of the associated record (callee/customer). Maps to <c>ActionRefId__c</c>.</summary>
    public string ActionRefId { get; set; } = string.Empty;

    /// <summary>Platform <c>ActionDefinition.Id</c>. Maps to <c>BookmarkDefinitionId__c</c>.</summary>
    public string BookmarkDefinitionId { get; set; } = string.Empty;

    /// <summary>ActionDefinition code (e.g. "ACTION_ITEM", "AI_BOOKMARK"). Maps to <c>BookmarkType__c</c>.</summary>
    public string BookmarkType { get; set; } = string.Empty;

    /// <summary>Bookmark text or transcription snippet. Maps to <c>Content__c</c>.</summary>
    public string Content { get; set; } = string.Empty;

    /// <summary>Bookmark status label. Maps to <c>Status__c</c>.</summary>
    public string Status { get; set; } = string.Empty;

    /// <summary>Human-readable action name. Maps to <c>Name__c</c>.</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>Action type code from the answered checklist. Maps to <c>ActionType__c</c>.</summary>
    public string ActionType { get; set; } = string.Empty;
}

/// <summary>
/// Task sync request message wrapper matching TaskSyncRequestMessage pattern.
/// Uses unique ID for RabbitMQ idempotency.
/// Now includes SyncReadinessFlags for multi-leg call scenarios.
/// </summary>
public class SFTaskSyncRequestMessage
{
    /// <summary>
    /// Unique message ID for RabbitMQ deduplication.
    /// Uses a new GUID to ensure uniqueness.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString();

    /// <summary>
    /// Call record ID from database.
    /// Used as the single source of truth for all sync state updates.
    /// </summary>
    public string CallRecordId { get; set; } = string.Empty;

    /// <summary>
    /// Tenant code for database connection.
    /// </summary>
    public string TenantCode { get; set; } = string.Empty;

    /// <summary>
    /// User ID of the agent.
    /// </summary>
    public string UserId { get; set; } = string.Empty;



    /// <summary>
    /// Actual Salesforce application URL for the tenant.
    /// </summary>
    public string ApplicationUrl { get; set; } = string.Empty;

    /// <summary>
    /// The Salesforce Task data to synchronize.
    /// </summary>
    public SFSyncPayload SyncPayload { get; set; } = new();

    /// <summary>
    /// Flag to indicate if this is coming from a Salesforce Package install and no callback to Salesforce is required (because the callback will fail, due to the token not yet having been issued)
    /// </summary>
    public bool IsPackageInstall { get; set; } = false;

    /// <summary>
    /// Readiness flags indicating which dependent processes are complete.
    /// Used to determine if the call is ready for Salesforce sync.
    /// </summary>
    public SyncReadinessFlags ReadinessFlags { get; set; } = new();

    /// <summary>
    /// Timestamp when this message was created.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Number of events aggregated in this request (for debugging/monitoring).
    /// </summary>
    public int AggregatedEventCount { get; set; } = 1;

    /// <summary>
    /// Per-request correlation token captured at enqueue time from the caller's HTTP context.
    /// Used by the sync worker to propagate the correlation to outbound Salesforce calls.
    /// </summary>
    public string? CorrelationToken { get; set; }
}

/// <summary>
/// Flags indicating readiness of dependent completion processes for a call.
/// A call is considered ready for sync only when both AI Summary and Bookmarks are complete.
/// </summary>
public class SyncReadinessFlags
{

    /// <summary>
    /// Determines if this call requires AI Summary processing before Salesforce sync.
    /// Controlled by feature flag, tenant settings, and user role.
    /// </summary>
    public bool AiSummaryApplicable { get; set; } = true;

    /// <summary>
    /// Determines if this call requires Bookmarks processing before Salesforce sync.
    /// Requires: AI Bookmarks enabled + tenant's AI enabled + user has role.
    /// </summary>
    public bool BookmarksApplicable { get; set; } = true;

    /// <summary>
    /// Flag indicating if the call has been completed.
    /// This includes normal calls and non-failed transfer scenarios.
    /// </summary>
    public bool IsCallCompleted { get; set; }

    /// <summary>
    /// Flag indicating if AI Summary processing has completed successfully.
    /// </summary>
    public bool IsAiSummaryProcessed { get; set; }

    /// <summary>
    /// Flag indicating if Bookmarks processing has completed successfully.
    /// </summary>
    public bool IsBookmarksProcessed { get; set; }

    /// <summary>
    /// Determines if the call is ready for Salesforce synchronization.
    /// Call completed is the primary gate. For calls with no AI processing (recording disabled),
    /// completion alone is sufficient. Otherwise both AI Summary and Bookmarks must also finish.
    /// </summary>
    public bool IsReadyForSync =>
        IsCallCompleted &&
        (!AiSummaryApplicable || IsAiSummaryProcessed) &&
        (!BookmarksApplicable || IsBookmarksProcessed);

    /// <summary>
    /// Sets all flags to true, indicating the call is ready for sync.
    /// </summary>
    public void SetAllCompleted()
    {
        // AiSummaryApplicable and BookmarksApplicable are left as they are; setting the three done
        // flags is enough for IsReadyForSync to be true.
        IsCallCompleted = true;
        IsAiSummaryProcessed = true;
        IsBookmarksProcessed = true;
    }

    /// <summary>
    /// Marks both AI Summary and Bookmarks as not applicable and already processed.
    /// Used for pre-connect failures where customer hung up before any voice connection.
    /// This ensures the call record can still sync to Salesforce despite early termination.
    /// </summary>
    public void SetNoDependentProcesses()
    {
        // Clearing the applicable flags alone would already satisfy IsReadyForSync; the processed
        // flags are also set so that readers checking them directly see the work as finished.
        AiSummaryApplicable = false;
        BookmarksApplicable = false;
        IsAiSummaryProcessed = true;
        IsBookmarksProcessed = true;
    }
}

/// <summary>
/// Update to the synchronization state based on call events.
/// Used to coordinate readiness flags across multi-leg call sequences.
/// </summary>
public class SyncStateUpdate
{
    /// <summary>
    /// Event type that triggered the update.
    /// </summary>
    public SyncEventType EventType { get; set; }

    /// <summary>
    /// Optional payload update to replace or merge with existing payload.
    /// </summary>
    public SFSyncPayload? PayloadUpdate { get; set; }

    /// <summary>
    /// Flag to force all readiness flags to true regardless of event type.
    /// Used for scenarios like successful transfers where original call is also complete.
    /// </summary>
    public bool ForceAllFlagsTrue { get; set; }

    /// <summary>
    /// Flag to skip processing AI summaries (used when recording/transcription is disabled).
    /// </summary>
    public bool SkipAiSummary { get; set; }

    /// <summary>
    /// Flag to skip processing bookmarks (used when AI bookmarks is disabled).
    /// </summary>
    public bool SkipBookmarks { get; set; }
}

/// <summary>
/// Represents the persistent synchronization state of a call record.
/// Stored in database to coordinate completion across ChildCalls.
/// </summary>
public class CallSyncState
{
    /// <summary>
    /// Call record ID - primary key for the sync state.
    /// </summary>
    public string CallRecordId { get; set; } = string.Empty;

    /// <summary>
    /// Tenant code for multi-tenant support.
    /// </summary>
    public string TenantCode { get; set; } = string.Empty;

    /// <summary>
    /// User ID who owns this call.
    /// </summary>
    public string UserId { get; set; } = string.Empty;



    /// <summary>
    /// Flag to indicate if this is coming from a Salesforce Package install and no callback to Salesforce is required (because the callback will fail, due to the token not yet having been issued)
    /// </summary>
    public bool IsPackageInstall { get; set; } = false;

    /// <summary>
    /// Application URL.
    /// </summary>
    public string ApplicationUrl { get; set; } = string.Empty;

    /// <summary>
    /// Readiness flags indicating which dependent processes are complete.
    /// </summary>
    public SyncReadinessFlags Flags { get; set; } = new();

    /// <summary>
    /// Accumulated sync payload with the latest available data.
    /// Updated incrementally as events arrive.
    /// </summary>
    public SFSyncPayload AccumulatedPayload { get; set; } = new();

    /// <summary>
    /// When this sync state was created.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// When this sync state was last updated.
    /// </summary>
    public DateTime LastUpdatedAt { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Number of events that have been aggregated into this sync state.
    /// </summary>
    public int UpdateCount { get; set; }

    /// <summary>
    /// Whether a sync message has already been published for this call record.
    /// Prevents duplicate messages when multiple ChildCalls complete simultaneously
    /// (e.g., combo failures on mobile agents, consult cancelled + customer failed).
    /// </summary>
    public bool HasBeenPublished { get; set; }

    /// <summary>
    /// When the sync message was published to the queue.
    /// </summary>
    public DateTime? PublishedAt { get; set; }

    /// <summary>
    /// Converts this sync state to a sync request message.
    /// </summary>
    public SFTaskSyncRequestMessage ToSyncRequestMessage()
    {
        // SyncPayload and ReadinessFlags are assigned by reference, so later changes to this
        // state's AccumulatedPayload or Flags also show in the message. Id gets a fresh GUID on
        // each call, so converting the same state twice yields two distinct message ids.
        // CorrelationToken is not carried over and stays null.
        return new SFTaskSyncRequestMessage
        {
            CallRecordId = CallRecordId,
            TenantCode = TenantCode,
            UserId = UserId,
            IsPackageInstall = IsPackageInstall,       
            ApplicationUrl = ApplicationUrl,
            SyncPayload = AccumulatedPayload,
            ReadinessFlags = Flags,
            CreatedAt = CreatedAt,
            AggregatedEventCount = UpdateCount
        };
    }
}
