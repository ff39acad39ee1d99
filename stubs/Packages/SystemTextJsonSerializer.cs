// Stand-in for the StackExchange.Redis.Extensions.System.Text.Json package, which no registry here
// serves: the Redis value serializer of StackExchange.Redis.Extensions.Core, on System.Text.Json.
using System.Text.Json;
using StackExchange.Redis.Extensions.Core;

namespace StackExchange.Redis.Extensions.System.Text.Json;

public sealed class SystemTextJsonSerializer : ISerializer
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);

    public byte[] Serialize<T>(T? item) => JsonSerializer.SerializeToUtf8Bytes(item, Options);

    public T? Deserialize<T>(byte[] serializedObject) => JsonSerializer.Deserialize<T>(serializedObject, Options);
}
