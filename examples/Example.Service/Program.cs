// A small service built on the library. Start: dotnet run --project examples/Example.Service
using Asp.Versioning;
using ProtoBuf.Grpc.Server;
using Serilog;
using SpaceGate;
using Example.Service;
using CYVITIX.Service.Base.Extensions;
using CYVITIX.Service.Base.Extensions.HealthChecks;
using CYVITIX.Service.Base.Extensions.Logging;
using CYVITIX.Service.Base.Grpc;
using CYVITIX.Service.Base.Models.Discovery;
using CYVITIX.Service.Base.Services.Context;
using CYVITIX.Service.Base.Services.Discovery;
using CYVITIX.Service.Base.Services.PlatformUsage;

var builder = WebApplication.CreateBuilder(args);
var services = builder.Services;

services.ConfigureLogging(builder.Configuration, builder.Environment);
builder.Host.UseSerilog();

services.AddHttpContextAccessor();
// Scoped, so each request reads its own HttpContext. This needs the accessor registered on the
// line above.
services.AddScoped<IRequestData, RequestData>();
services.AddSingleton<IGrpcIncomingContextApplier, GrpcIncomingContextApplier>();
services.AddSingleton<IGrpcOutboundContextForwarder, GrpcOutboundContextForwarder>();
services.AddSingleton<IPlatformUsageRecorder, LoggingPlatformUsageRecorder>();

services.AddSelfCheck();
services.AddStartupHealthChecks();
services.AddMediatR(configuration => configuration.RegisterServicesFromAssemblyContaining<PingHandler>());
// HealthController receives these instances and passes them to its base controller.
services.AddSingleton<PingRequest>();
services.AddSingleton<HealthRequest>();

services.AddCyvitixIncomingGrpcContext();
services.AddCodeFirstGrpc();

// Binds the ServiceContract section. The gateway URL tested before registration comes from this
// same section.
services.Configure<ServiceContract>(builder.Configuration.GetSection("ServiceContract"));
services.AddSingleton<IDynamicReconfigureService, DynamicReconfigureService>();
services.AddSingleton<IServiceProvider<ServiceContract>, ServiceProvider<ServiceContract>>();
services.AddServiceEndpointDiscovery(builder.Configuration);
services.AddSpaceGateOutboundGrpcAuthentication(builder.Configuration);
// StatusController uses this client to reach this service's own gRPC health service through
// discovery.
services.AddSingleton<ExampleServiceClient>();

services.AddControllers();
services.AddApiVersioning(options => options.AssumeDefaultVersionWhenUnspecified = true).AddMvc();

var app = builder.Build();
app.UseRequestLogContext();
app.RegisterHealthCheckProbes();
app.MapControllers();
app.MapGrpcService<HealthGrpcService>();

// Registers with the gateway only when a gateway URL is configured, and asks for the registration
// to be removed on exit.
if (!string.IsNullOrEmpty(builder.Configuration["ServiceContract:GatewayUrl"]))
    app.Services.GetRequiredService<IServiceProvider<ServiceContract>>().Register(unregisterOnExit: true);

// Blocks until the host shuts down.
app.Run();
