/*
 * Encrypts and decrypts string fields with AES-GCM under one 32-byte key, which the constructor
 * reads from options and checks once. Protect writes nonce, ciphertext and tag into one buffer.
 * Unprotect parses it back through TryReadPayload. IsCiphertextFormat uses the same parser to
 * recognise protected values without decrypting them. Each call creates its own AesGcm over the
 * shared key.
 */
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Options;

namespace CYVITIX.Service.Base.Security;

/// <summary>
/// AES-256-GCM field encryption. A protected value is the prefix followed by base64 of a fresh
/// nonce, the ciphertext and the tag, so a changed value or another key fails to unprotect.
/// </summary>
public sealed class AesGcmSecretFieldEncryption : ISecretFieldEncryption
{
    public const string Prefix = "aesgcm:v1:";

    private const int KeySize = 32;
    /// <summary>
    /// A 12-byte nonce and a 16-byte tag, so every payload carries 28 bytes beyond the ciphertext.
    /// </summary>
    private const int NonceSize = 12;
    private const int TagSize = 16;

    private readonly byte[] _key;

    public AesGcmSecretFieldEncryption(IOptions<SecretFieldEncryptionOptions> options)
    {
        var key = options.Value.Key;
        // Every configuration problem (missing, not base64, wrong length) surfaces as
        // InvalidOperationException at construction.
        if (string.IsNullOrWhiteSpace(key))
            throw new InvalidOperationException("SecretFieldEncryption:Key is not configured.");

        try
        {
            _key = Convert.FromBase64String(key);
        }
        catch (FormatException exception)
        {
            throw new InvalidOperationException("SecretFieldEncryption:Key is not valid base64.", exception);
        }

        if (_key.Length != KeySize)
            throw new InvalidOperationException($"SecretFieldEncryption:Key must be {KeySize} bytes, not {_key.Length}.");
    }

    public string Protect(string plain)
    {
        ArgumentNullException.ThrowIfNull(plain);
        var plainBytes = Encoding.UTF8.GetBytes(plain);
        // For "abc" (3 UTF-8 bytes) the buffer is 12 + 3 + 16 = 31 bytes: nonce at 0–11,
        // ciphertext at 12–14, tag at 15–30.
        var payload = new byte[NonceSize + plainBytes.Length + TagSize];
        var nonce = payload.AsSpan(0, NonceSize);
        // A fresh random nonce on each call means protecting the same text twice gives different
        // strings.
        RandomNumberGenerator.Fill(nonce);

        using var aes = new AesGcm(_key, TagSize);
        aes.Encrypt(nonce, plainBytes, payload.AsSpan(NonceSize, plainBytes.Length), payload.AsSpan(NonceSize + plainBytes.Length));
        return Prefix + Convert.ToBase64String(payload);
    }

    public string Unprotect(string value)
    {
        if (!TryReadPayload(value, out var payload))
            throw new FormatException("Value is not in the protected format.");

        // TryReadPayload guarantees at least 28 bytes, so this is never negative. An empty
        // plaintext gives a 28-byte payload and a length of 0.
        var cipherLength = payload.Length - NonceSize - TagSize;
        var plainBytes = new byte[cipherLength];
        using var aes = new AesGcm(_key, TagSize);
        // If the tag does not match, because of another key or altered bytes, Decrypt throws a
        // CryptographicException and returns no text.
        aes.Decrypt(payload.AsSpan(0, NonceSize), payload.AsSpan(NonceSize, cipherLength), payload.AsSpan(NonceSize + cipherLength), plainBytes);
        return Encoding.UTF8.GetString(plainBytes);
    }

    /// <summary>
    /// Checks only the prefix, the base64 and the minimum length; the tag is not verified here.
    /// </summary>
    public bool IsCiphertextFormat(string value) => TryReadPayload(value, out _);

    private static bool TryReadPayload(string? value, out byte[] payload)
    {
        payload = [];
        // Null gives false instead of throwing, so Unprotect(null) ends in FormatException.
        if (value is null || !value.StartsWith(Prefix, StringComparison.Ordinal))
            return false;

        try
        {
            payload = Convert.FromBase64String(value[Prefix.Length..]);
        }
        catch (FormatException)
        {
            return false;
        }

        // Rejects payloads too short to hold a nonce and a tag.
        return payload.Length >= NonceSize + TagSize;
    }
}
