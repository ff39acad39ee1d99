/*
 * Rewrites US spellings in text to UK ones using a snapshot. A regex picks out words made of
 * letters, and each word's part before any apostrophe is looked up in lowercase. Skipped words
 * stay as they are, and a found replacement takes on the original word's capitalisation.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace CYVITIX.Service.Base.Spelling;

/// <summary>
/// Converts common US English tokens to UK English for British English (<c>en-gb</c>) callers.
/// Non-British locales are never modified.
/// </summary>
public static partial class UkSpellingNormalizer
{
    public static bool IsBritishEnglish(string? language)
    {
        if (string.IsNullOrWhiteSpace(language))
            return false;

        // Underscores become hyphens, so "en_gb" and " EN-GB " both match, while "en" and
        // "en-GB-x" do not.
        var normalized = language.Trim().Replace('_', '-');
        return normalized.Equals("en-GB", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Applies token replacement when the snapshot contains mappings.
    /// Empty snapshot (no config) returns the input unchanged.
    /// </summary>
    public static string Apply(
        string? text,
        UkSpellingSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        if (string.IsNullOrEmpty(text) || snapshot.Mappings.Count == 0)
            return text ?? string.Empty;

        // Only letter runs are tokens, so "re-organize" yields two words and digits are never
        // touched. One apostrophe followed by letters stays inside the token, e.g. "color's".
        return WordRegex().Replace(text, match => ReplaceWord(match.Value, snapshot));
    }

    private static string ReplaceWord(string word, UkSpellingSnapshot snapshot)
    {
        var apostropheIndex = word.IndexOf('\'', StringComparison.Ordinal);
        var stem = apostropheIndex >= 0 ? word[..apostropheIndex] : word;
        // For example, "color's" splits into stem "color" and suffix "'s", giving "colour's".
        var suffix = apostropheIndex >= 0 ? word[apostropheIndex..] : string.Empty;

        var key = stem.ToLowerInvariant();
        // Skip is checked before mappings, so a skipped word is never replaced even when a mapping
        // exists.
        if (key.Length == 0 || snapshot.Skip.Contains(key))
            return word;

        if (!snapshot.Mappings.TryGetValue(key, out var replacement))
            return word;

        return ApplyCase(stem, replacement) + suffix;
    }

    private static string ApplyCase(string original, string replacement)
    {
        if (original.Length == 0 || replacement.Length == 0)
            return replacement;

        // "COLOR" gives "COLOUR" and "Color" gives "Colour"; any other casing, such as "cOLOR",
        // gets the replacement exactly as stored.
        if (original.All(char.IsUpper))
            return replacement.ToUpperInvariant();

        if (char.IsUpper(original[0]))
            return char.ToUpper(replacement[0], CultureInfo.InvariantCulture)
                + replacement[1..];

        return replacement;
    }

    [GeneratedRegex(@"\b[\p{L}]+(?:'[\p{L}]+)?\b", RegexOptions.CultureInvariant)]
    private static partial Regex WordRegex();
}
