/*
 * Builds a US→UK spelling lookup once at construction and serves normalization calls from it. It
 * loads the embedded JSON list, builds a skip set from configuration or the built-in words, then
 * lets overrides edit both. Inflected forms are generated from the result last. The finished maps
 * go into a snapshot that UkSpellingNormalizer applies to text, and nothing changes after
 * construction.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace CYVITIX.Service.Base.Spelling;

/// <summary>
/// Loads US→UK mappings from the embedded list (american_to_british_sp.json)
/// and applies <see cref="UkSpellingConfiguration" /> overrides and skip list.
/// </summary>
public sealed class FileUkSpellingDictionary : IUkSpellingDictionary
{
    private const string ResourceFileName = "american_to_british_sp.json";

    /// <summary>
    /// Built once; every Normalize call reads the same snapshot.
    /// </summary>
    private readonly UkSpellingSnapshot _snapshot;

    // Words that should never be converted.
    private static readonly string[] DefaultSkip =
    [
        "check", "practice", "practicing", "story", "tire", "draft",
        "disk", "license", "licensing", "mom", "jail", "connection",
        "ton", "meter", "gray", "ax", "inquire", "install", "gram"
    ];

    public FileUkSpellingDictionary(
        IOptions<UkSpellingConfiguration> options,
        ILogger<FileUkSpellingDictionary> logger)
    {
        ArgumentNullException.ThrowIfNull(options);
        ArgumentNullException.ThrowIfNull(logger);

        // A null options value is treated as empty configuration, which gives the built-in skip
        // words and no overrides.
        _snapshot = BuildSnapshot(options.Value ?? new UkSpellingConfiguration(), logger);
    }

    public string Normalize(string text) =>
        UkSpellingNormalizer.Apply(text, _snapshot);

    /// <summary>
    /// Non-British callers get the text back unchanged, with null turned into an empty string.
    /// </summary>
    public string NormalizeIfBritishEnglish(string text, string language) =>
        UkSpellingNormalizer.IsBritishEnglish(language)
            ? Normalize(text)
            : (text ?? string.Empty);

    private static UkSpellingSnapshot BuildSnapshot(
        UkSpellingConfiguration config,
        ILogger logger)
    {
        var mappings = LoadEmbeddedMappings();
        var skip = BuildSkipSet(config);
        // Overrides run after loading and before expansion, so they can remove, add or replace
        // base mappings. Their edits also decide which inflections get generated.
        var overrideCount = ApplyOverrides(config, mappings, skip);

        ExpandInflections(mappings, skip);

        logger.LogInformation(
            "[UkSpelling] Loaded {Count} US→UK mappings from resource file ({Overrides} appsettings overrides, {Skip} skip words)",
            mappings.Count,
            overrideCount,
            skip.Count);

        return new UkSpellingSnapshot(mappings, skip);
    }

    private static HashSet<string> BuildSkipSet(UkSpellingConfiguration config)
    {
        // A non-empty configured list replaces the built-in words entirely rather than adding to
        // them; entries are trimmed and lowercased, and blank ones are dropped.
        IEnumerable<string> skip = config.Skip.Count > 0 ? config.Skip : DefaultSkip;
        return new HashSet<string>(
            skip.Select(NormalizeKey).Where(s => s.Length > 0),
            StringComparer.Ordinal);
    }

    private static int ApplyOverrides(
        UkSpellingConfiguration config,
        Dictionary<string, string> mappings,
        HashSet<string> skip)
    {
        var count = 0;
        foreach (var (usWord, ukWord) in config.Overrides)
        {
            var key = NormalizeKey(usWord);
            if (key.Length == 0)
                continue;

            // An empty or whitespace value removes the mapping and force-skips the word; any other
            // value sets the mapping and un-skips it. For example, "color": "" drops "color" and
            // adds it to skip.
            var value = ukWord?.Trim() ?? string.Empty;
            if (value.Length == 0)
            {
                mappings.Remove(key);
                skip.Add(key);
            }
            else
            {
                mappings[key] = value;
                skip.Remove(key);
            }

            // Counts every non-blank key processed, removals and replacements alike, for the log
            // line.
            count++;
        }

        return count;
    }

    private static string NormalizeKey(string word) =>
        (word ?? string.Empty).Trim().ToLowerInvariant();

    /// <summary>
    /// Adds regular plurals, -ise/-isation, -ed/-ing from stem, e.g. analyzed → analysed.
    /// </summary>
    private static void ExpandInflections(
        Dictionary<string, string> mappings,
        HashSet<string> skip)
    {
        // New forms are collected apart from mappings because adding to a dictionary while
        // enumerating it throws.
        var generated = new Dictionary<string, string>(StringComparer.Ordinal);

        void Add(string from, string to)
        {
            if (from.Length == 0 || from == to || skip.Contains(from))
                return;

            // Existing mappings, overrides included, always win over generated forms, and the
            // first generated value for a form is kept.
            if (!mappings.ContainsKey(from) && !generated.ContainsKey(from))
                generated[from] = to;
        }

        foreach (var (us, uk) in mappings)
        {
            if (skip.Contains(us) || us.Length == 0 || uk.Length == 0)
                continue;

            // For example, "color"→"colour" gives "colors"→"colours".
            if (CanTakeRegularPlural(us))
                Add(us + "s", uk + "s");

            if (us.EndsWith("ize", StringComparison.Ordinal)
                && uk.EndsWith("ise", StringComparison.Ordinal))
            {
                // For example, "organize"→"organise" adds "organized", "organizing",
                // "organization", "organizations", "organizable", "organizer" and "organizers"
                // with their -is- forms.
                AddIzeInflections(us, uk, Add);
                continue;
            }

            if (us.EndsWith("yze", StringComparison.Ordinal)
                && uk.EndsWith("yse", StringComparison.Ordinal))
            {
                // Drops the final "e" before the suffix, e.g. "analyze"→"analyse" gives
                // "analyzed"→"analysed" and "analyzing"→"analysing".
                Add(us[..^1] + "ed", uk[..^1] + "ed");
                Add(us[..^1] + "ing", uk[..^1] + "ing");
                continue;
            }

            if (us.EndsWith("or", StringComparison.Ordinal)
                && uk.EndsWith("our", StringComparison.Ordinal))
            {
                // For example, "color"→"colour" gives "colored"→"coloured" and
                // "coloring"→"colouring".
                Add(us + "ed", uk + "ed");
                Add(us + "ing", uk + "ing");
                continue;
            }

            // Matches a UK form that is the US word minus one "l", e.g. "fulfill"→"fulfil" gives
            // "fulfillment"→"fulfilment" and its plural.
            if (us.EndsWith("ll", StringComparison.Ordinal) && uk == us[..^1])
            {
                Add(us + "ment", uk + "ment");
                Add(us + "ments", uk + "ments");
            }
        }

        foreach (var (from, to) in generated)
            mappings[from] = to;
    }

    /// <summary>
    /// Excludes words ending in s, x, z, ch, sh or y, whose plurals are not formed by adding a bare
    /// "s".
    /// </summary>
    private static bool CanTakeRegularPlural(string us) =>
        !us.EndsWith('s') && !us.EndsWith('x') && !us.EndsWith('z')
        && !us.EndsWith("ch", StringComparison.Ordinal)
        && !us.EndsWith("sh", StringComparison.Ordinal)
        && !us.EndsWith('y');

    private static void AddIzeInflections(
        string us,
        string uk,
        Action<string, string> add)
    {
        add(us[..^1] + "ed", uk[..^1] + "ed");
        add(us[..^1] + "ing", uk[..^1] + "ing");

        add(us[..^3] + "ization", uk[..^3] + "isation");
        add(us[..^3] + "izations", uk[..^3] + "isations");
        add(us[..^3] + "izable", uk[..^3] + "isable");
        add(us[..^3] + "izer", uk[..^3] + "iser");
        add(us[..^3] + "izers", uk[..^3] + "isers");
    }

    private static Dictionary<string, string> EmptyMap() =>
        new(StringComparer.Ordinal);

    private static Dictionary<string, string> LoadEmbeddedMappings()
    {
        var assembly = typeof(FileUkSpellingDictionary).Assembly;
        // Manifest names carry a namespace prefix, so the first name ending with the file name,
        // ignoring case, is taken.
        var resourceName = assembly
            .GetManifestResourceNames()
            .FirstOrDefault(n => n.EndsWith(ResourceFileName, StringComparison.OrdinalIgnoreCase));

        // With no resource the map starts empty, and text passes through unchanged unless
        // overrides add entries.
        if (resourceName is null)
            return EmptyMap();

        using var stream = assembly.GetManifestResourceStream(resourceName);
        if (stream is null)
            return EmptyMap();

        // A JSON null yields an empty map; malformed JSON throws out of the constructor.
        var raw = JsonSerializer.Deserialize<Dictionary<string, string>>(stream)
            ?? EmptyMap();

        // Drops blank keys or values, then trims and lowercases keys to match lookup while values
        // keep their case. Two keys that become equal after this make ToDictionary throw.
        return raw
            .Where(kv => !string.IsNullOrWhiteSpace(kv.Key) && !string.IsNullOrWhiteSpace(kv.Value))
            .ToDictionary(
                kv => kv.Key.Trim().ToLowerInvariant(),
                kv => kv.Value.Trim(),
                StringComparer.Ordinal);
    }
}
