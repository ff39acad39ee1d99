using ProtoBuf;
using CYVITIX.Service.Base.Models.Responses;

namespace CYVITIX.Service.Base.Models;

/// <summary>
/// Wrapper that gRPC services return; a set Error stands for a failed call. Subtypes sent over
/// code-first gRPC must be listed as ProtoInclude so protobuf-net carries the base members.
/// </summary>
[ProtoContract]
[ProtoInclude(10, typeof(PingResponse))]
[ProtoInclude(11, typeof(HealthCheckResponse))]
public class GrpcResponse : BaseResponse
{
    [ProtoMember(1)]
    public ApiError? Error { get; set; }
}

[ProtoContract]
public class GrpcDataResponse<T> : GrpcResponse
{
    [ProtoMember(2)]
    public T? Data { get; set; }
}

[ProtoContract]
public class GrpcListResponse<T> : GrpcDataResponse<List<T>>
{
}

[ProtoContract]
public class GrpcPagedListResponse<T> : GrpcListResponse<T>
{
    [ProtoMember(3)]
    public Pagination? Pagination { get; set; }
}

[ProtoContract]
public class Pagination
{
    [ProtoMember(1)]
    public int PageNumber { get; set; }

    [ProtoMember(2)]
    public int PageSize { get; set; }

    [ProtoMember(3)]
    public int TotalCount { get; set; }
}
