namespace CYVITIX.Service.Base.Spelling;

/// <summary>
/// Immutable US→UK mappings and skip list built from embedded resources and configuration.
/// </summary>
public sealed class UkSpellingSnapshot
{
    /// <summary>
    /// Shared instance with no mappings, for which Apply returns input unchanged.
    /// </summary>
    public static readonly UkSpellingSnapshot Empty =
        new(new Dictionary<string, string>(), new HashSet<string>());

    public UkSpellingSnapshot(
        IReadOnlyDictionary<string, string> mappings,
        IReadOnlySet<string> skip)
    {
        // Stores the collections as given; immutability depends on callers not keeping and
        // changing them.
        Mappings = mappings;
        Skip = skip;
    }

    public IReadOnlyDictionary<string, string> Mappings { get; }

    public IReadOnlySet<string> Skip { get; }
}
