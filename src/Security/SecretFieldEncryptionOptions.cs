namespace CYVITIX.Service.Base.Security;

/// <summary>
/// Bound from the "SecretFieldEncryption" section.
/// </summary>
public class SecretFieldEncryptionOptions
{
    /// <summary>
    /// Base64 of a 32-byte AES-256 key.
    /// </summary>
    public string? Key { get; set; }
}
