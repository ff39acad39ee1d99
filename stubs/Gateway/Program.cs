// Starts the gateway stand-in: dotnet run --project stubs/Gateway
var app = await Gateway.GatewayApp.BuildAsync(args);
await app.RunAsync();
