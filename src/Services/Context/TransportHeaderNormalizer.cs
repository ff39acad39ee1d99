namespace CYVITIX.Service.Base.Services.Context;

public static class TransportHeaderNormalizer
{
    /// <summary>
    /// The trimmed header value, or null when it is blank.
    /// </summary>
    public static string? Normalize(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
