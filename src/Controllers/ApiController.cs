using System.Runtime.CompilerServices;

using Grpc.Core;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using ProtoBuf.Grpc;

using CYVITIX.Service.Base.Models;
using CYVITIX.Service.Base.Models.Responses;
using CYVITIX.Service.Base.Services.Context;

namespace CYVITIX.Service.Base.Controllers;

/// <summary>
/// Base for API controllers. It maps gRPC response wrappers to HTTP status codes and builds call
/// contexts for downstream calls.
/// </summary>
[ApiController]
[Produces("application/json")]
[Route("api/v{version:apiVersion}/[controller]")]
public abstract class ApiController : ControllerBase
{

    private readonly ILogger _logger;

    public ApiController(ILogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Configures gRPC call context with RequestContext.
    /// </summary>
    /// <param name="requestData">Request data containing headers and connection info</param>
    /// <param name="cancellationToken">Optional cancellation token</param>
    /// <returns>Configured CallContext</returns>
    protected static CallContext ConfigureCallContext(
        IRequestData requestData,
        CancellationToken cancellationToken = default)
    {
        return ConfigureCallContextImpl(requestData, cancellationToken);
    }
    
    /// <summary>
    /// Configures gRPC call context with RequestContext.
    /// </summary>
    /// <param name="requestData">Request data containing headers and connection info</param>
    /// <param name="copyToken">Whether to copy the authorization token header</param>
    /// <param name="cancellationToken">Optional cancellation token</param>
    /// <returns>Configured CallContext with metadata</returns>
    protected static CallContext ConfigureCallContext(
    IRequestData requestData, bool copyToken,
        CancellationToken cancellationToken = default)
    {
        // Checks the request context before anything is forwarded downstream. A throw here stops
        // the call before any metadata is built.
        RequestContextConsistency.ValidateForDownstreamForwarding(requestData);

        Metadata? metadata = null;

        string authorization;
        // Add token to metadata with X- prefix
        if (copyToken)
        {
            // The caller's Authorization header is forwarded as X-User-Token. When it is missing
            // or empty, no metadata is attached at all.
            authorization = requestData.GetHeaderValue("Authorization");
            if (!string.IsNullOrEmpty(authorization))
            {
                metadata = new Metadata
                {
                    { "X-User-Token", authorization }
                };
            }
        }
            
        // CallOptions converts to CallContext implicitly. A null metadata means the call carries
        // no extra headers.
        return new CallOptions(metadata, cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Configures gRPC call context for streaming file uploads with RequestContext.
    /// Ignores stream termination for file streaming.
    /// </summary>
    /// <param name="requestData">Request data containing headers and connection info</param>
    /// <param name="cancellationToken">Optional cancellation token</param>
    /// <returns>Configured CallContext for file uploads</returns>
    protected static CallContext ConfigureFileUploadContext(
        IRequestData requestData,
        CancellationToken cancellationToken = default)
    {
        // Get base call context
        var baseContext = ConfigureCallContextImpl(requestData, cancellationToken);
        
        // Add file upload specific call flags
        return new CallContext(
            baseContext.CallOptions,
            CallContextFlags.IgnoreStreamTermination,
            null
        );
    }
    #region Formatting
    /// <summary>
    /// A set Error always wins over the payload. The error is mapped through the ApiError overload
    /// instead of being wrapped as data.
    /// </summary>
    protected ActionResult FormatResponse<T>(T response, [CallerMemberName] string actionName = "") where T : GrpcResponse
    {
        if (response.Error != null)
            return FormatResponse(response.Error);

        ObjectResponse<T> responseData = new ObjectResponse<T>(response);

        return FormatResponse(responseData, actionName);
    }

    protected ActionResult FormatDataResponse<T>(GrpcDataResponse<T> response, [CallerMemberName] string actionName = "")
    {
        if (response.Error != null)
            return FormatResponse(response.Error);

        ObjectResponse<T> responseData = new ObjectResponse<T>(response.Data);

        return FormatResponse(responseData, actionName);
    }

    protected ActionResult FormatListResponse<T>(GrpcListResponse<T> response, [CallerMemberName] string actionName = "")
    {
        if (response.Error != null)
            return FormatResponse(response.Error);

        // The list response is passed as a whole. Its own type decides the status in the switch
        // below, which is 200 unless it derives from a mapped type.
        return FormatResponse((BaseResponse)response, actionName);
    }

    protected ActionResult FormatPagedListResponse<T>(GrpcPagedListResponse<T> response, [CallerMemberName] string actionName = "")
    {
        if (response.Error != null)
            return FormatResponse(response.Error);


        var pagedResponse = new PagedListResponse<T>(response.Data, response.Pagination);

        return FormatResponse(pagedResponse, actionName);
    }

    /// <summary>
    /// 8 * 1024 = 8192 bytes per upload chunk.
    /// </summary>
    protected readonly static int FileUploadChunkSize = 8 * 1024; // 8KB

    /// <summary>
    /// actionName defaults to the calling method's name and is used only in the 503 log line.
    /// </summary>
    protected ActionResult FormatResponse(BaseResponse response, [CallerMemberName] string actionName = "")
    {
        // Handle redirect responses
        if (response is RedirectResponse redirectResponse)
        {
            // Redirects are checked before the status switch, so a redirect is never serialized as
            // a JSON body.
            return redirectResponse.Permanent 
                ? RedirectPermanent(redirectResponse.Url)
                : Redirect(redirectResponse.Url);
        }

        // Handle all API error responses with proper HTTP status codes
        switch (response)
        {
            // Type patterns match in order. A more general response type placed above a more
            // specific one would capture it and change its status code.
            case ServiceNotAvaliableResponse:
                _logger.LogWarning(actionName + ": Service Not Avaliable.");
                return StatusCode(503, response);

            case NotFoundResponse:
                return StatusCode(404, response);

            case ConflictResponse:
                return StatusCode(409, response);

            case UnauthorizedResponse:
                return StatusCode(401, response);

            case ForbiddenResponse:
                return StatusCode(403, response);

            // Any ErrorResponse not matched above becomes 400.
            case ErrorResponse:
                return StatusCode(400, response);

            // Handle success responses with proper status codes
            case CreatedResponse:
                return StatusCode(201, response);

            case DeletedResponse:
                // No body is sent with 204, so the response object is dropped.
                return StatusCode(204); // 204 No Content for successful deletions

            default:
                // Any response type not listed above, including plain success wrappers, returns
                // 200 with the body.
                return StatusCode(200, response); // Default to 200 OK
        }
    }

    protected ActionResult FormatResponse(ApiError error)
    {
        ObjectResult result = null;
        // Matches the string values in ErrorCodes, which end in "Response". Any other code,
        // including ServiceNotAvaliableResponse, falls to 400 with an ErrorResponse.
        switch (error.ErrorCode)
        {
            case "NotFoundResponse":
                result = StatusCode(404, new NotFoundResponse(error));
                break;
            case "ConflictResponse":
                result = StatusCode(409, new ConflictResponse(error));
                break;
            case "UnauthorizedResponse":
                result = StatusCode(401, new UnauthorizedResponse(error));
                break;
            case "ForbiddenResponse":
                result = StatusCode(403, new ForbiddenResponse(error));
                break;
            default:
                result = StatusCode(400, new ErrorResponse(error));
                break;
        }

        return result;
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Configures gRPC call context with RequestContext.
    /// Centralized implementation to eliminate duplication across all CallContext configuration methods.
    /// </summary>
    /// <param name="requestData">Request data containing headers and connection info</param>
    /// <param name="cancellationToken">Optional cancellation token</param>
    /// <returns>Configured CallContext</returns>
    private static CallContext ConfigureCallContextImpl(
        IRequestData requestData,
        CancellationToken cancellationToken = default)
    {
        // Performs the same consistency check as the token-copying overload, but never attaches
        // the caller's token.
        RequestContextConsistency.ValidateForDownstreamForwarding(requestData);
        return new CallOptions(cancellationToken: cancellationToken);
    }

    #endregion
}
