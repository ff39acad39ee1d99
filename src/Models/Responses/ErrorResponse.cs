/*
 * Error response types. The base holds an ApiError, set once at construction. Each subclass only
 * marks a failure kind, so ApiController picks the status by type: 404, 409, 401, 403 and 503 as
 * the tests show.
 */
namespace CYVITIX.Service.Base.Models.Responses;

/// <summary>
/// Carries an ApiError; each subtype maps to its own HTTP status in ApiController.
/// </summary>
public class ErrorResponse : BaseResponse
{
    public ErrorResponse(ApiError error)
    {
        Error = error;
    }

    public ApiError Error { get; }
}

public class NotFoundResponse : ErrorResponse
{
    public NotFoundResponse(ApiError error) : base(error)
    {
    }
}

public class ConflictResponse : ErrorResponse
{
    public ConflictResponse(ApiError error) : base(error)
    {
    }
}

public class UnauthorizedResponse : ErrorResponse
{
    public UnauthorizedResponse(ApiError error) : base(error)
    {
    }
}

public class ForbiddenResponse : ErrorResponse
{
    public ForbiddenResponse(ApiError error) : base(error)
    {
    }
}

public class ServiceNotAvaliableResponse : ErrorResponse
{
    public ServiceNotAvaliableResponse(ApiError error) : base(error)
    {
    }
}
