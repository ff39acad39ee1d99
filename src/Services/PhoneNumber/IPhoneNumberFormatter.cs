/*
 * Declares phone number formatting for injected use, plus static helpers that forward directly to
 * PhoneNumberFormatter's static methods. Callers can reach those helpers through the interface
 * type without an instance.
 */
using CYVITIX.Service.Base.Models.PhoneNumber;

namespace CYVITIX.Service.Base.Services.PhoneNumber;

public interface IPhoneNumberFormatter
{
    /// <summary>
    /// Without an explicit region, numbers are formatted with "GB" as the fallback region.
    /// </summary>
    PhoneNumberFormattingResult FormatContactNumber(string contactNumber, string fallbackRegion = "GB");
    string ExtractSipNumber(string number);

    /// <inheritdoc cref="PhoneNumberFormatter.NormalizeToE164" />
    static string NormalizeToE164(string phone, string defaultCountryCode = "1") =>
        PhoneNumberFormatter.NormalizeToE164(phone, defaultCountryCode);

    /// <inheritdoc cref="PhoneNumberFormatter.IsValidE164" />
    static bool IsValidE164(string phone) =>
        PhoneNumberFormatter.IsValidE164(phone);

    /// <inheritdoc cref="PhoneNumberFormatter.AreEqual" />
    static bool AreEqual(string phone1, string phone2) =>
        PhoneNumberFormatter.AreEqual(phone1, phone2);

    /// <inheritdoc cref="PhoneNumberFormatter.FormatForDisplay" />
    static string FormatForDisplay(string phoneE164) =>
        PhoneNumberFormatter.FormatForDisplay(phoneE164);
}
