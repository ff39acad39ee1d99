/*
 * Checks contact number formatting to E.164 with a default region, and the static helpers for
 * normalizing, validating, comparing, displaying and SIP extraction. Input that cannot be
 * formatted comes back unchanged with Valid false.
 */
using CYVITIX.Service.Base.Services.PhoneNumber;

namespace CYVITIX.Service.Base.Tests;

public class PhoneNumberFormatterTests
{
    private readonly IPhoneNumberFormatter _formatter = new PhoneNumberFormatter();

    /// <summary>
    /// The region matters for national forms such as "020 …". The third row shows a "00" prefix
    /// read as international even when the region is US.
    /// </summary>
    [Theory]
    [InlineData("+44 20 7946 0958", "GB", "+442079460958", true)]
    [InlineData("020 7946 0958", "GB", "+442079460958", true)]
    [InlineData("0044 20 7946 0958", "US", "+442079460958", true)]
    [InlineData("foobar", "GB", "foobar", false)]
    [InlineData("", "GB", "", false)]
    public void FormatContactNumber_gives_e164_or_keeps_invalid_input(string input, string region, string number, bool valid)
    {
        var result = _formatter.FormatContactNumber(input, region);
        Assert.Equal((number, valid), (result.Number, result.Valid));
    }

    [Fact]
    public void E164_helpers_and_sip_extraction()
    {
        // Ten digits without a country code get "+1".
        Assert.Equal("+15551234567", IPhoneNumberFormatter.NormalizeToE164("(555) 123-4567"));
        Assert.Equal("+442079460958", IPhoneNumberFormatter.NormalizeToE164("+44 20 7946 0958"));
        // Nineteen digits: the "00" is dropped and the rest is cut to 15 digits, the E.164
        // maximum, giving +123456789012345.
        Assert.Equal("+123456789012345", IPhoneNumberFormatter.NormalizeToE164("0012345678901234567"));
        Assert.Equal("", IPhoneNumberFormatter.NormalizeToE164(" "));
        Assert.True(IPhoneNumberFormatter.IsValidE164("+15551234567"));
        // A country code cannot start with 0.
        Assert.False(IPhoneNumberFormatter.IsValidE164("+0123456"));
        // A bare ten-digit number equals its "+1" form; an empty string equals nothing.
        Assert.True(IPhoneNumberFormatter.AreEqual("5551234567", "+1 555 123 4567"));
        Assert.False(IPhoneNumberFormatter.AreEqual("5551234567", ""));
        // Only "+1" numbers get the grouped display form; others come back as given.
        Assert.Equal("+1 (555) 123-4567", IPhoneNumberFormatter.FormatForDisplay("+15551234567"));
        Assert.Equal("+442079460958", IPhoneNumberFormatter.FormatForDisplay("+442079460958"));
        // The "sip:" scheme and the host part are stripped, and a plain number passes through
        // unchanged.
        Assert.Equal("+15550100", _formatter.ExtractSipNumber("sip:+15550100@sip.example"));
        Assert.Equal("+15550100", _formatter.ExtractSipNumber("+15550100"));
    }
}
