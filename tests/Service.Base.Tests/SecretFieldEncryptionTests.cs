/*
 * Tests the secret field encryption that AddSecretFieldEncryption builds from the
 * SecretFieldEncryption:Key setting. Protected values round-trip, differ on each call and carry a
 * prefix. Tampered input, another key or unprefixed text are refused. A key that is missing or not
 * 32 bytes fails as soon as the service is resolved.
 */
using System.Security.Cryptography;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using CYVITIX.Service.Base.Extensions;
using CYVITIX.Service.Base.Security;

namespace CYVITIX.Service.Base.Tests;

public class SecretFieldEncryptionTests
{
    private static ISecretFieldEncryption Build(string? key)
    {
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["SecretFieldEncryption:Key"] = key })
            .Build();
        return new ServiceCollection().AddSecretFieldEncryption(configuration)
            .BuildServiceProvider().GetRequiredService<ISecretFieldEncryption>();
    }

    /// <summary>
    /// A fresh random 32-byte key, base64 encoded as the setting expects.
    /// </summary>
    private static string NewKey() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));

    [Fact]
    public void Protect_round_trips_and_refuses_tampered_values_and_other_keys()
    {
        var key = NewKey();
        var encryption = Build(key);

        var protectedValue = encryption.Protect("s3cret ✓");
        Assert.NotEqual(protectedValue, encryption.Protect("s3cret ✓"));
        Assert.Equal("s3cret ✓", Build(key).Unprotect(protectedValue));
        Assert.True(encryption.IsCiphertextFormat(protectedValue));
        Assert.False(encryption.IsCiphertextFormat("s3cret"));

        // Strip the prefix, flip the lowest bit of the last decoded byte and re-encode, so the
        // value still parses but no longer authenticates.
        var bytes = Convert.FromBase64String(protectedValue[AesGcmSecretFieldEncryption.Prefix.Length..]);
        bytes[^1] ^= 1;
        var tampered = AesGcmSecretFieldEncryption.Prefix + Convert.ToBase64String(bytes);
        Assert.ThrowsAny<CryptographicException>(() => encryption.Unprotect(tampered));
        Assert.ThrowsAny<CryptographicException>(() => Build(NewKey()).Unprotect(protectedValue));
        Assert.Throws<FormatException>(() => encryption.Unprotect("s3cret"));
    }

    [Fact]
    public void A_missing_or_wrong_size_key_fails_at_construction()
    {
        Assert.Throws<InvalidOperationException>(() => Build(null));
        // A 16-byte key is valid base64 but the wrong length, so only the size check can reject
        // it.
        Assert.Throws<InvalidOperationException>(() => Build(Convert.ToBase64String(new byte[16])));
    }
}
