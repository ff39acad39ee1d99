/*
 * Availability values that System.Text.Json writes as member names rather than numbers.
 */
using System.Text.Json.Serialization;

namespace CYVITIX.Service.Base.Models.Discovery;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum Availability
{
    Avaliable,

    Unvaliable
}
