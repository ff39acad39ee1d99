/*
 * Normalizes text either unconditionally or depending on a supplied language string.
 */
namespace CYVITIX.Service.Base.Spelling;

public interface IUkSpellingDictionary
{
    string Normalize(string text);

    string NormalizeIfBritishEnglish(string text, string language);
}
