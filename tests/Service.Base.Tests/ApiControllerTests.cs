/*
 * Tests ApiController's response formatting and call context helpers through a nested subclass
 * that makes the protected members public. The first test maps response types and ApiError codes
 * to HTTP statuses. The second checks that gRPC wrappers yield their error status or wrap their
 * data. The third builds requests from header sets through TestRequest and checks which headers
 * reach the gRPC call options and when the request is rejected.
 */
using System.IO;
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using ProtoBuf.Grpc;
using CYVITIX.Service.Base.Controllers;
using CYVITIX.Service.Base.Models;
using CYVITIX.Service.Base.Models.Responses;
using CYVITIX.Service.Base.Services.Context;

namespace CYVITIX.Service.Base.Tests;

public class ApiControllerTests
{
    /// <summary>
    /// Exists only to expose the protected helpers. It passes a NullLogger, so nothing is logged.
    /// </summary>
    private sealed class TestController() : ApiController(NullLogger.Instance)
    {
        public ActionResult Format(BaseResponse response) => FormatResponse(response);
        public ActionResult Format(ApiError error) => FormatResponse(error);
        public ActionResult Format<T>(T response) where T : GrpcResponse => FormatResponse(response);
        public ActionResult FormatData<T>(GrpcDataResponse<T> response) => FormatDataResponse(response);
        public ActionResult FormatList<T>(GrpcListResponse<T> response) => FormatListResponse(response);
        public ActionResult FormatPaged<T>(GrpcPagedListResponse<T> response) => FormatPagedListResponse(response);
        public static CallContext Call(IRequestData data, bool copyToken) => ConfigureCallContext(data, copyToken);
        public static CallContext Call(IRequestData data) => ConfigureCallContext(data);
        public static CallContext Upload(IRequestData data) => ConfigureFileUploadContext(data);
    }

    /// <summary>
    /// The ErrorCode "NotFoundResponse" makes FormatResponse(ApiError) give 404. The wrapper test
    /// reuses this error, so every error case there expects 404.
    /// </summary>
    private static readonly ApiError Error = new() { ErrorCode = "NotFoundResponse", Title = "t", Details = "d" };

    /// <summary>
    /// Reads the status from either result kind. It gives null for other results, such as
    /// RedirectResult.
    /// </summary>
    private static int? Status(ActionResult result) => result switch
    {
        ObjectResult objectResult => objectResult.StatusCode,
        StatusCodeResult statusCodeResult => statusCodeResult.StatusCode,
        _ => null
    };

    [Fact]
    public void FormatResponse_maps_response_types_to_status_codes()
    {
        var controller = new TestController();
        Assert.Equal(503, Status(controller.Format(new ServiceNotAvaliableResponse(Error))));
        Assert.Equal(404, Status(controller.Format(new NotFoundResponse(Error))));
        Assert.Equal(409, Status(controller.Format(new ConflictResponse(Error))));
        Assert.Equal(401, Status(controller.Format(new UnauthorizedResponse(Error))));
        Assert.Equal(403, Status(controller.Format(new ForbiddenResponse(Error))));
        // InternalServerError maps to 400, not 500.
        Assert.Equal(400, Status(controller.Format(new InternalServerError(Error))));
        Assert.Equal(201, Status(controller.Format(new CreatedResponse())));
        Assert.Equal(204, Status(controller.Format(new DeletedResponse())));
        // A plain BaseResponse with no special type gives 200.
        Assert.Equal(200, Status(controller.Format(new BaseResponse())));
        // A RedirectResponse becomes a RedirectResult carrying its Url and Permanent flag.
        var redirect = Assert.IsType<RedirectResult>(controller.Format(new RedirectResponse { Url = "/next", Permanent = true }));
        Assert.True(redirect.Permanent);
        Assert.Equal("/next", redirect.Url);

        // The ErrorCode string chooses the status and the body type. The code
        // "ServiceNotAvaliableResponse" gives 400 with a plain ErrorResponse, while the typed
        // ServiceNotAvaliableResponse gives 503.
        foreach (var (code, status, type) in new[]
        {
            ("NotFoundResponse", 404, typeof(NotFoundResponse)), ("ConflictResponse", 409, typeof(ConflictResponse)),
            ("UnauthorizedResponse", 401, typeof(UnauthorizedResponse)), ("ForbiddenResponse", 403, typeof(ForbiddenResponse)),
            ("ServiceNotAvaliableResponse", 400, typeof(ErrorResponse))
        })
        {
            var result = Assert.IsType<ObjectResult>(controller.Format(new ApiError { ErrorCode = code }));
            Assert.Equal(status, result.StatusCode);
            Assert.IsType(type, result.Value);
        }
    }

    [Fact]
    public void Grpc_wrappers_give_the_error_status_or_their_data()
    {
        var controller = new TestController();
        // A set Error takes precedence in all four wrappers, and each yields 404 from the shared
        // error.
        Assert.Equal(404, Status(controller.Format(new PingResponse { Error = Error })));
        Assert.Equal(404, Status(controller.FormatData(new GrpcDataResponse<int> { Error = Error })));
        Assert.Equal(404, Status(controller.FormatList(new GrpcListResponse<int> { Error = Error })));
        Assert.Equal(404, Status(controller.FormatPaged(new GrpcPagedListResponse<int> { Error = Error })));

        var ping = new PingResponse();
        // A GrpcResponse without an error is wrapped in ObjectResponse, whose Data is the same
        // instance.
        Assert.Same(ping, Assert.IsType<ObjectResponse<PingResponse>>(((ObjectResult)controller.Format(ping)).Value).Data);
        // FormatData unwraps Data, so the body is ObjectResponse<int> holding 7.
        Assert.Equal(7, Assert.IsType<ObjectResponse<int>>(((ObjectResult)controller.FormatData(new GrpcDataResponse<int> { Data = 7 })).Value).Data);
        var list = new GrpcListResponse<int> { Data = [1, 2] };
        // FormatList returns the list wrapper itself as the body, without rewrapping.
        Assert.Same(list, ((ObjectResult)controller.FormatList(list)).Value);
        var pagination = new Pagination { PageNumber = 2 };
        // A paged wrapper becomes PagedListResponse with the same data and the same Pagination
        // instance.
        var paged = Assert.IsType<PagedListResponse<int>>(((ObjectResult)controller.FormatPaged(new GrpcPagedListResponse<int> { Data = [3], Pagination = pagination })).Value);
        Assert.Equal([3], paged.Data!);
        Assert.Same(pagination, paged.Pagination);
    }

    [Fact]
    public void Call_contexts_carry_the_token_only_when_asked_and_check_the_request_first()
    {
        var provider = TestRequest.Services().BuildServiceProvider();
        // Each call starts a new request with the given headers and resolves that request's scoped
        // IRequestData.
        IRequestData Data(IDictionary<string, string> headers) =>
            TestRequest.Start(provider, headers).RequestServices.GetRequiredService<IRequestData>();

        var data = Data(new Dictionary<string, string> { ["Authorization"] = "Bearer abc", ["X-Tenant-Code"] = "acme" });
        // With copyToken, the Authorization value is forwarded unchanged as X-User-Token.
        Assert.Equal("Bearer abc", TestController.Call(data, copyToken: true).CallOptions.Headers!.GetValue("X-User-Token"));
        // Without copyToken, or without an Authorization header, no headers are set at all. The
        // tenant header is not forwarded on its own.
        Assert.Null(TestController.Call(data, copyToken: false).CallOptions.Headers);
        Assert.Null(TestController.Call(Data(new Dictionary<string, string>()), copyToken: true).CallOptions.Headers);
        // The one-argument overload behaves like copyToken false.
        Assert.Null(TestController.Call(data).CallOptions.Headers);
        // IgnoreStreamTermination is non-public, so it is read by reflection. Only the file upload
        // context sets it.
        var ignoreStreamTermination = typeof(CallContext).GetProperty("IgnoreStreamTermination", BindingFlags.NonPublic | BindingFlags.Instance)!;
        Assert.Equal(true, ignoreStreamTermination.GetValue(TestController.Upload(data)));
        Assert.Equal(false, ignoreStreamTermination.GetValue(TestController.Call(data)));

        // A bearer token together with an X-Login-UserId header counts as inconsistent. Both
        // helpers throw InvalidDataException before building any context.
        var inconsistent = Data(new Dictionary<string, string> { ["Authorization"] = "Bearer abc", ["X-Login-UserId"] = "user-1" });
        Assert.Throws<InvalidDataException>(() => TestController.Call(inconsistent, copyToken: true));
        Assert.Throws<InvalidDataException>(() => TestController.Upload(inconsistent));
    }
}
