using System.IO;

namespace CYVITIX.Service.Base.Services.Context;

/// <summary>
/// Format rules for identity values: non-blank, at most 128 characters, ASCII letters and digits
/// plus a few separators that differ by kind. Tenant codes take no '.', since RedisHelper joins key
/// parts with dots.
/// </summary>
public static class SpaceGateIdentityFormats
{
    public const int MaxLength = 128;

    /// <summary>
    /// Does nothing for a null or empty value; otherwise throws InvalidDataException naming the
    /// label and the check's error when the check fails.
    /// </summary>
    public static void ValidateOptionalValue(string? value, Func<string, (bool, string?)> check, string label)
    {
        if (string.IsNullOrEmpty(value))
            return;

        var (valid, error) = check(value);
        if (!valid)
            throw new InvalidDataException($"Invalid {label}: {error}");
    }

    public static bool IsValidUamUserId(string? value, out string? error) => IsValid(value, "-", out error);

    public static bool IsValidTenantCode(string? value, out string? error) => IsValid(value, "-_", out error);

    public static bool IsValidClientId(string? value, out string? error) => IsValid(value, "-_.:", out error);

    public static bool IsValidZitadelSubject(string? value, out string? error) => IsValid(value, "-_@.", out error);

    private static bool IsValid(string? value, string allowedSeparators, out string? error)
    {
        if (string.IsNullOrWhiteSpace(value))
            error = "value is blank.";
        else if (value.Length > MaxLength)
            error = $"value is longer than {MaxLength} characters.";
        else if (value.Any(c => !char.IsAsciiLetterOrDigit(c) && !allowedSeparators.Contains(c)))
            error = $"value may hold only letters, digits and '{allowedSeparators}'.";
        else
            error = null;

        return error is null;
    }
}
