using System;
using System.Text.RegularExpressions;
using ServiceRegister;
using PhoneNumbers;
using CYVITIX.Service.Base.Models.PhoneNumber;

namespace CYVITIX.Service.Base.Services.PhoneNumber;

[SingletonService]
public partial class PhoneNumberFormatter : IPhoneNumberFormatter
{
    private readonly PhoneNumberUtil _phoneNumberUtil;

    public PhoneNumberFormatter()
    {
        _phoneNumberUtil = PhoneNumberUtil.GetInstance();
    }

    /// <summary>
    /// Tries, in order, a parse as given, a parse in fallbackRegion, then a parse as international
    /// digits. The first result that passes is returned as E.164 with success true.
    /// </summary>
    public PhoneNumberFormattingResult FormatContactNumber(string contactNumber, string fallbackRegion = "GB")
    {
        if (string.IsNullOrEmpty(contactNumber))
        {
            return new PhoneNumberFormattingResult(contactNumber, false);
        }

        var trimmedNumber = contactNumber.Trim();

        // First try direct parsing - this handles numbers with or without international prefix
        var directParseResult = TryFormatParsedNumber(trimmedNumber);
        // With a null region, the parse succeeds only for input in international form, such as a
        // leading '+'. Any number that parses is returned, without an IsValidNumber check.
        if (directParseResult != null)
        {
            return directParseResult;
        }

        // Try with fallback region if direct parsing failed
        var regionParse = TryParsePhoneNumber(trimmedNumber, fallbackRegion);
        // This step covers national numbers such as a leading trunk 0 and accepts only valid
        // results. Its parse is kept for the final fallback.
        if (regionParse != null && _phoneNumberUtil.IsValidNumber(regionParse))
        {
            return ToFormattingResult(regionParse);
        }

        // Handle cases where users type double-0 then number
        var digitsOnlyNumber = NonDigit.Replace(trimmedNumber, string.Empty);
        // A bare "00" is left alone so an empty string is never parsed. For example, "0044 20 7946
        // 0000" becomes "+442079460000".
        if (digitsOnlyNumber.StartsWith("00", StringComparison.Ordinal) && digitsOnlyNumber.Length > 2)
        {
            digitsOnlyNumber = digitsOnlyNumber.Substring(2);
        }

        if (digitsOnlyNumber.Length > 0)
        {
            var internationalNumber = TryParsePhoneNumber($"+{digitsOnlyNumber}");
            if (internationalNumber != null && _phoneNumberUtil.IsValidNumber(internationalNumber))
            {
                return ToFormattingResult(internationalNumber);
            }
        }

        // Return the original even if it's not a valid phone number (e.g., "foobar")
        return regionParse != null 
            ? ToFormattingResult(regionParse)
            : new PhoneNumberFormattingResult(contactNumber, false);
    }

    private PhoneNumberFormattingResult TryFormatParsedNumber(string contactNumber, string region = null)
    {
        var parsedNumber = TryParsePhoneNumber(contactNumber, region);
        return parsedNumber != null ? ToFormattingResult(parsedNumber) : null;
    }

    private PhoneNumbers.PhoneNumber TryParsePhoneNumber(string contactNumber, string region = null)
    {
        try
        {
            return _phoneNumberUtil.Parse(contactNumber, region);
        }
        catch (NumberParseException)
        {
            return null;
        }
    }

    private PhoneNumberFormattingResult ToFormattingResult(PhoneNumbers.PhoneNumber number)
    {
        return new PhoneNumberFormattingResult(
            _phoneNumberUtil.Format(number, PhoneNumberFormat.E164),
            true);
    }

    public string ExtractSipNumber(string number)
    {
        // The match takes the text between a ':' and the next '@'. Input without that shape, or
        // with nothing in between, yields an empty match and is returned unchanged. A null number
        // throws.
        var sipMatch = SipNumberPattern.Match(number);

        if (!string.IsNullOrEmpty(sipMatch.Value))
        {
            return sipMatch.Value;
        }

        return number;
    }

    // Pre-computed regex patterns for better performance
    private static readonly Regex NonDigitOrPlus = NonDigitOrPlusRegex();
    private static readonly Regex NonDigit = NonDigitRegex();
    private static readonly Regex E164Pattern = E164PatternRegex();
    private static readonly Regex SipNumberPattern = SipNumberRegex();

    /// <summary>
    /// Normalize a phone number to E.164 format (e.g., +15551234567)
    /// </summary>
    /// <param name="phone">Input phone number in various formats</param>
    /// <param name="defaultCountryCode">Default country code if not present (e.g., "1" for US/Canada)</param>
    /// <returns>E.164 formatted phone number</returns>
    public static string NormalizeToE164(string phone, string defaultCountryCode = "1")
    {
        if (string.IsNullOrWhiteSpace(phone))
            return string.Empty;

        // A '+' plus the 15 digits that E.164 allows.
        const int MaxE164Length = 16; // including leading '+'

        // Remove all non-digit characters except leading '+'
        var cleaned = NonDigitOrPlus.Replace(phone.Trim(), "");

        // Handle leading '+'
        if (cleaned.StartsWith('+'))
        {
            // Already has + sign, validate format
            if (E164Pattern.IsMatch(cleaned))
            {
                return cleaned;
            }
            // Remove + for further processing
            cleaned = cleaned.Substring(1);
        }

        // Remove leading 0s (common in some regions)
        cleaned = cleaned.TrimStart('0');

        // Check if we have a country code
        // US/Canada numbers are 10 digits (area code + number) or 11 with country code
        if (cleaned.Length >= 10)
        {
            // For example, "(555) 123-4567" gives "5551234567" (10 digits) and becomes
            // "+15551234567". Longer numbers are assumed to carry their own country code.
            if (cleaned.Length == 10 && !string.IsNullOrEmpty(defaultCountryCode))
            {
                // Likely a 10-digit number without country code, add default
                cleaned = defaultCountryCode + cleaned;
            }
            
            // Validate and format with + prefix
            var result = "+" + cleaned;
            if (E164Pattern.IsMatch(result))
            {
                return result;
            }
        }

        // If all else fails, return with + prefix if it looks like a number
        var fallback = "+" + cleaned;

        // Over-long input is cut to the first 15 digits rather than rejected.
        return fallback.Length <= MaxE164Length ? fallback : fallback.Substring(0, MaxE164Length);
    }

    /// <summary>
    /// Validates if a phone number is in valid E.164 format
    /// </summary>
    /// <param name="phone">Phone number to validate</param>
    /// <returns>True if valid E.164 format</returns>
    public static bool IsValidE164(string phone)
    {
        if (string.IsNullOrWhiteSpace(phone))
            return false;

        return E164Pattern.IsMatch(phone);
    }

    /// <summary>
    /// Compares two phone numbers after normalization
    /// </summary>
    public static bool AreEqual(string phone1, string phone2)
    {
        // Two blank inputs count as equal. Both sides are normalized with the default country code
        // "1", so a 10-digit number equals the same number written with +1.
        if (string.IsNullOrWhiteSpace(phone1) && string.IsNullOrWhiteSpace(phone2))
            return true;
        
        if (string.IsNullOrWhiteSpace(phone1) || string.IsNullOrWhiteSpace(phone2))
            return false;

        var normalized1 = NormalizeToE164(phone1);
        var normalized2 = NormalizeToE164(phone2);

        return string.Equals(normalized1, normalized2, StringComparison.Ordinal);
    }

    /// <summary>
    /// Formats a phone number for display
    /// </summary>
    /// <param name="phoneE164">E.164 formatted phone number</param>
    /// <returns>Display formatted phone number</returns>
    public static string FormatForDisplay(string phoneE164)
    {
        if (string.IsNullOrWhiteSpace(phoneE164))
            return string.Empty;

        var cleaned = NonDigit.Replace(phoneE164, "");

        // US/Canada format: +1 (555) 123-4567
        if (cleaned.StartsWith('1') && cleaned.Length == 11)
        {
            return $"+1 ({cleaned.Substring(1, 3)}) {cleaned.Substring(4, 3)}-{cleaned.Substring(7, 4)}";
        }

        // Numbers outside the +1 plan are returned exactly as passed in.
        return phoneE164;
    }

    // Source-generated regex for E.164 format (7-15 digits after the '+')
    [GeneratedRegex(@"^\+[1-9]\d{6,14}$", RegexOptions.Compiled)]
    private static partial Regex E164PatternRegex();

    // Source-generated regexes for number sanitization
    [GeneratedRegex(@"[^\d+]", RegexOptions.Compiled)]
    private static partial Regex NonDigitOrPlusRegex();

    // Source-generated regex matching non-digit characters
    [GeneratedRegex(@"\D", RegexOptions.Compiled)]
    private static partial Regex NonDigitRegex();

    // SIP-style phone uris like "sip:+15550100@sip.example"
    [GeneratedRegex(@"(?<=\:)(.*?)(?=\@)")]
    private static partial Regex SipNumberRegex();
}
