using ProtoBuf;

namespace CYVITIX.Service.Base.Models;

/// <summary>
/// An error as services return it; ErrorCode holds one of the ErrorCodes values.
/// </summary>
[ProtoContract]
[ProtoInclude(10, typeof(ValidationError))]
public class ApiError
{
    [ProtoMember(1)]
    public string ErrorCode { get; set; } = string.Empty;

    [ProtoMember(2)]
    public string Title { get; set; } = string.Empty;

    [ProtoMember(3)]
    public string Details { get; set; } = string.Empty;
}

/// <summary>
/// An error found while checking input, such as custom field values.
/// </summary>
[ProtoContract]
public class ValidationError : ApiError
{
}
