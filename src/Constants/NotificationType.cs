/*
 * Notification kinds, each pinned to a fixed integer value.
 */
using System.Text.Json.Serialization;

using Newtonsoft.Json.Converters;

namespace CYVITIX.Service.Base.Constants;

/// <summary>
/// Both attributes make System.Text.Json and Newtonsoft.Json write and read the member name instead
/// of the number, so renaming a member changes serialized data.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
[Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
public enum NotificationType
{
    /// <summary>
    /// NotSet is the zero value, so an unassigned field of this type reads as NotSet.
    /// </summary>
    NotSet = 0,

    CallList = 1,

    Misscall = 2,

    Voicemail = 3,

    CallWrapUp = 4,

    BookmarkTriggered = 5,

    ScheduledCalls = 6,

    CampaignMembers = 7,

    Campaigns = 8,

    Lists = 9,

    Teams = 10,

    ShareCallRecord = 11,

    DivertedCall = 12,

    CoachingTips = 13,

    DeletedScheduleCall = 14
}
