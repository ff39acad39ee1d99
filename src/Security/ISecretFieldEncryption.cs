/*
 * String protect and unprotect operations, plus a check for whether a value already has ciphertext
 * format.
 */
namespace CYVITIX.Service.Base.Security;

public interface ISecretFieldEncryption
{
    string Protect(string plain);

    string Unprotect(string value);

    bool IsCiphertextFormat(string value);
}
