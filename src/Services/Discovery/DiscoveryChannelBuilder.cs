/*
 * Supplies the one Redis pub/sub channel that service updates travel on, matched literally rather
 * than as a pattern.
 */
using StackExchange.Redis;

namespace CYVITIX.Service.Base.Services.Discovery;

public static class DiscoveryChannelBuilder
{
    public static RedisChannel GetDiscoveryChannel()
    {
        return new RedisChannel("CYVITIX.Services.Updates", RedisChannel.PatternMode.Literal);
    }
}
