/*
 * Defines the response hierarchy: ObjectResponse wraps one value, PagedListResponse narrows that
 * value to a list and adds the Pagination shared with gRPC responses, and the remaining types
 * carry only a redirect target or nothing.
 */
namespace CYVITIX.Service.Base.Models.Responses;

/// <summary>
/// Base of every response that ApiController formats; its type decides the HTTP status.
/// </summary>
public class BaseResponse
{
}

public class ObjectResponse<T> : BaseResponse
{
    public ObjectResponse(T? data)
    {
        Data = data;
    }

    public T? Data { get; set; }
}

public class PagedListResponse<T> : ObjectResponse<List<T>>
{
    /// <summary>
    /// Both arguments may be null and are stored as given, with no check that the list length
    /// matches the page size.
    /// </summary>
    public PagedListResponse(List<T>? data, Pagination? pagination)
        : base(data)
    {
        Pagination = pagination;
    }

    public Pagination? Pagination { get; set; }
}

public class RedirectResponse : BaseResponse
{
    public string Url { get; set; } = string.Empty;

    public bool Permanent { get; set; }
}

public class CreatedResponse : BaseResponse
{
}

public class DeletedResponse : BaseResponse
{
}
