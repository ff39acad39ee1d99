namespace CYVITIX.Service.Base.Spelling;

/// <summary>
/// Customise US→UK normalisation via appsettings (section <c>UkSpelling</c>).
/// The base mapping list is embedded in this assembly (american_to_british_sp.json).
/// </summary>
public class UkSpellingConfiguration
{
    /// <summary>
    /// Configuration section name to bind these options from.
    /// </summary>
    public const string SectionName = "UkSpelling";

    /// <summary>
    /// Optional US spelling → UK spelling overrides. Set value to empty to remove a mapping or force-skip.
    /// </summary>
    public Dictionary<string, string> Overrides { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Optional full skip-list replacement. When empty, built-in safety words are used
    /// (check, practice, license, …).
    /// </summary>
    public List<string> Skip { get; set; } = [];
}
