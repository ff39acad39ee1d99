/*
 * Tests custom field validation for contacts. A definition keyed by the contact's full type name
 * plus its ContactType checks a dictionary of remote id to string value. It returns a pair: a
 * validity flag and an error. The error carries Details text and an ErrorCode.
 */
using cyvitix.documents.Enums;
using cyvitix.documents.Models.CustomFields;
using CYVITIX.Service.Base.Constants;
using CYVITIX.Service.Base.Services.CustomFields;

namespace CYVITIX.Service.Base.Tests;

public class CustomFieldValidatorTests
{
    private static readonly Contact Lead = new() { ContactType = "Lead" };

    /// <summary>
    /// Builds a new definition on every call, so each Validate run gets its own instance. The key
    /// is the Contact type's full name plus ".Lead", which matches the Lead contact's ContactType.
    /// </summary>
    private static CustomFieldsDefinition Definition() => new()
    {
        CustomFields =
        {
            [$"{typeof(Contact).FullName}.Lead"] =
            [
                new CustomField { RemoteId = "Active", CustomFieldType = CustomFieldType.Boolean },
                new CustomField { RemoteId = "Score", CustomFieldType = CustomFieldType.Number, FieldLength = 3, FieldDecimalLength = 1 },
                new CustomField { RemoteId = "Since", CustomFieldType = CustomFieldType.DateTime },
                new CustomField { RemoteId = "Colour", CustomFieldType = CustomFieldType.PickList, PickListValues = [new() { Value = "Red" }] },
                new CustomField { RemoteId = "Note", CustomFieldType = CustomFieldType.Text, FieldLength = 5, IsNullable = true },
                new CustomField { RemoteId = "Owner", CustomFieldType = CustomFieldType.Text, IsReadOnly = true },
            ]
        }
    };

    [Fact]
    public void Validate_accepts_a_valid_set_and_reports_the_first_fault()
    {
        // All five values pass. Score's "123.50" is accepted while "12.34" later fails on decimal
        // places, so the trailing zero is not counted against FieldDecimalLength 1. "Note" may be
        // empty because it is nullable. Owner is left out because it is read-only.
        var (valid, error) = Definition().Validate(Lead, new Dictionary<string, string>
        {
            ["Active"] = "true", ["Score"] = "123.50", ["Since"] = "2024-01-01", ["Colour"] = "Red", ["Note"] = ""
        });
        Assert.True(valid);
        Assert.Null(error);

        // Each case sends a single key, so the expected message comes from that field alone. "Re"
        // and "" show that a pick-list value must match a listed value exactly, and that an empty
        // value is rejected for this non-nullable pick list.
        foreach (var (key, value, details) in new[]
        {
            ("Missing", "x", "does not have a Missing custom field defined"),
            ("Owner", "x", "Owner value is read-only"),
            ("Score", "1234", "Score maximum length: 3"),
            ("Score", "12.34", "maximum decimal places: 1"),
            ("Colour", "Blue", "Colour value is invalid"),
            ("Colour", "Re", "Colour value is invalid"),
            ("Colour", "", "Colour value is invalid"),
        })
        {
            (valid, error) = Definition().Validate(Lead, new Dictionary<string, string> { [key] = value });
            Assert.False(valid);
            Assert.Contains(details, error!.Details);
            Assert.Equal(ErrorCodes.InvalidInput, error.ErrorCode);
        }

        (valid, error) = Definition().Validate(new Contact { ContactType = "Account" }, new Dictionary<string, string>());
        Assert.False(valid);
        Assert.Equal(ErrorCodes.InvalidOperation, error!.ErrorCode);
    }
}
