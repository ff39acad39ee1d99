/*
 * Checks a map of custom-field values, keyed by field RemoteId, against the field definitions
 * registered for a document type. Each Validate overload resolves a type name, looks up that
 * type's field list and walks the entries in order, stopping at the first unknown, read-only or
 * malformed value. Private helpers do the per-type parsing and length checks. The result pairs a
 * success flag with an error that is null only on success.
 */
using cyvitix.documents.Enums;
using cyvitix.documents.Models.CustomFields;
using cyvitix.services.core.Documents;
using CYVITIX.Service.Base.Constants;
using CYVITIX.Service.Base.Models;

namespace CYVITIX.Service.Base.Services.CustomFields;

public static class CustomFieldValidator
{
    /// <summary>
    /// Only the first failing entry is reported, even when several values are bad. When T is
    /// generic, the full name of its first type argument is looked up instead of T's own.
    /// </summary>
    public static (bool, ValidationError?) Validate<T>(this CustomFieldsDefinition customFieldsDefinition, T document, Dictionary<string, string> data) where  T : IDocument
    {
        var type = typeof(T);
        string typeName = type.IsGenericType ? type.GenericTypeArguments[0].FullName! : type.FullName!;

        // The runtime document decides here, so each contact type gets its own field list under a
        // key of the form "<Contact full name>.<ContactType>".
        if (document is Contact contact)
        {
            typeName = $"{typeof(Contact).FullName}.{contact.ContactType}";
        }
        
        // A missing, null or empty list fails the whole call, even when data is empty.
        if (!customFieldsDefinition.CustomFields.TryGetValue(typeName, out var customFieldList) || customFieldList == null || customFieldList.Count == 0)
        {
            return (false, new ValidationError
            {
                Title = "Invalid Operation",
                Details = $"{typeName} does not have any custom fields defined.",
                ErrorCode = ErrorCodes.InvalidOperation
            });
        }

        foreach (var item in data)
        {
            // RemoteId matching is exact and case-sensitive; if two definitions share a RemoteId,
            // the first one is used.
            var customField = customFieldList.FirstOrDefault(cf => cf.RemoteId == item.Key);
            if (customField == null)
            {
                return (false, new ValidationError
                {
                    Title = "Invalid Input",
                    Details = $"{typeName} does not have a {item.Key} custom field defined.",
                    ErrorCode = ErrorCodes.InvalidInput
                });
            }

            // Read-only fields are rejected whenever they appear in data, even with an empty
            // value, because this check runs before the nullable skip.
            if (customField.IsReadOnly)
            {
                return (false, new ValidationError
                {
                    Title = "Invalid Input",
                    Details = $"{typeName} - {customField.RemoteId} value is read-only",
                    ErrorCode = ErrorCodes.InvalidInput
                });
            }

            // Empty or null values skip type checks only for nullable fields; otherwise they go to
            // the helpers, where Text accepts "" but Boolean, Number and DateTime reject it.
            if (customField.IsNullable && string.IsNullOrEmpty(item.Value))
            {
                continue;
            }
            
            var (result, error) = customField.CustomFieldType switch
            {
                CustomFieldType.Boolean => ValidateBoolean(typeName, customField, item.Value),
                CustomFieldType.Number => ValidateNumber(typeName, customField, item.Value),
                CustomFieldType.DateTime => ValidateDateTime(typeName, customField, item.Value),
                CustomFieldType.PickList => ValidatePickList(typeName, customField, item.Value),
                CustomFieldType.Text => ValidateText(typeName, customField, item.Value),
                _ => (false, new ValidationError
                {
                    Title = "Invalid Input",
                    Details = $"{typeName} custom field type {customField.CustomFieldType} validation is unhanded.",
                    ErrorCode = ErrorCodes.InvalidInput
                })
            };

            if (!result)
            {
                return (result, error);
            }
        }
        
        return (true, null);
    }

    /// <summary>
    /// Follows the same walk as the overload above, but without a document: the name comes only
    /// from T, so contacts are not split by ContactType. An empty field list is allowed here, so an
    /// empty data map passes, while any key in data fails as undefined.
    /// </summary>
    public static (bool, ValidationError?) Validate<T>(this CustomFieldsDefinition customFieldsDefinition, Dictionary<string, string> data) where T : IDocument
    {
        var type = typeof(T);
        string name = type.IsGenericType ? type.GenericTypeArguments[0].FullName! : type.FullName!;

        if (!customFieldsDefinition.CustomFields.TryGetValue(name, out var customFieldList) || customFieldList == null)
        {
            return (false, new ValidationError
            {
                Title = "Invalid Operation",
                Details = $"{name} does not have any custom fields defined.",
                ErrorCode = ErrorCodes.InvalidOperation
            });
        }

        foreach (var item in data)
        {
            var customField = customFieldList.FirstOrDefault(cf => cf.RemoteId == item.Key);
            if (customField == null)
            {
                return (false, new ValidationError
                {
                    Title = "Invalid Input",
                    Details = $"{name} does not have a {item.Key} custom field defined.",
                    ErrorCode = ErrorCodes.InvalidInput
                });
            }
            if (customField.IsReadOnly)
            {
                return (false, new ValidationError
                {
                    Title = "Invalid Input",
                    Details = $"{name} - {customField.RemoteId} value is read-only",
                    ErrorCode = ErrorCodes.InvalidInput
                });
            }

            if (customField.IsNullable && string.IsNullOrEmpty(item.Value))
            {
                continue;
            }
            
            var (result, error) = customField.CustomFieldType switch
            {
                CustomFieldType.Boolean => ValidateBoolean(name, customField, item.Value),
                CustomFieldType.Number => ValidateNumber(name, customField, item.Value),
                CustomFieldType.DateTime => ValidateDateTime(name, customField, item.Value),
                CustomFieldType.PickList => ValidatePickList(name, customField, item.Value),
                CustomFieldType.Text => ValidateText(name, customField, item.Value),
                _ => (false, new ValidationError
                {
                    Title = "Invalid Input",
                    Details = $"{name} custom field type {customField.CustomFieldType} validation is unhandled.",
                    ErrorCode = ErrorCodes.InvalidInput
                })
            };

            if (!result)
            {
                return (result, error);
            }
        }
        
        return (true, null);
    }

    private static (bool, ValidationError?) ValidateBoolean(string typeName, CustomField customField, string data)
    {
        // bool.TryParse accepts only "true" or "false", ignoring case and surrounding whitespace,
        // so "1" or "yes" fail.
        if (bool.TryParse(data, out _))
        {
           return (true, null);
        }

        return (false, new ValidationError
        {
            Title = "Invalid Input",
            Details = typeName + " - " + customField.RemoteId + " value is invalid",
            ErrorCode = ErrorCodes.InvalidInput
        });
    }

    private static (bool, ValidationError?) ValidateNumber(string typeName, CustomField customField, string data)
    {
        // Any string double accepts passes the type check, including exponent forms such as "1e5".
        // A null FieldLength then means no size limit at all.
        if (!double.TryParse(data, out double dataAsDouble))
        {
            return (false, new ValidationError
            {
                Title = "Invalid Input",
                Details = typeName + " - " + customField.RemoteId + " value is invalid",
                ErrorCode = ErrorCodes.InvalidInput
            });
        }

        if (customField.FieldLength == null)
        {
            return (true, null);
        }
        
        // A leading sign is no digit, so "-123" counts 3 like "123". Without a '.', the rest of
        // the string is counted.
        data = data.TrimStart('-', '+');
        var decimalIndex = data.IndexOf('.');
        if (decimalIndex == -1)
        {
            // With FieldLength 4, "-1234" passes with 4 digits and "12345" fails.
            if (data.Length > customField.FieldLength)
            {
                return (false, new ValidationError
                {
                    Title = "Invalid Input",
                    Details = $"{customField.RemoteId} maximum length: {customField.FieldLength}",
                    ErrorCode = ErrorCodes.InvalidInput
                });
            }
        }
        else
        {
            // Trailing zeros after the point are dropped before counting. With FieldLength 3 and
            // FieldDecimalLength 2, "123.400" becomes "123.4", giving 3 integer digits and 1
            // decimal digit, so it passes. "1234.5" fails because the point sits at index 4. The
            // trim stops at the '.', so decimalIndex still points at it.
            data = data.TrimEnd('0');
            // A null FieldDecimalLength counts as 0, so any nonzero decimal digit fails: "1.5" is
            // rejected, while "1.0" passes after trimming.
            if (decimalIndex > customField.FieldLength
                || (data.Length - decimalIndex - 1) > customField.FieldDecimalLength.GetValueOrDefault())
            {
                return (false, new ValidationError
                {
                    Title = "Invalid Input",
                    Details = $"{customField.RemoteId} maximum length: {customField.FieldLength}, maximum decimal places: {customField.FieldDecimalLength.GetValueOrDefault()}",
                    ErrorCode = ErrorCodes.InvalidInput
                });
            }
        }

        return (true, null);
    }

    private static (bool, ValidationError?) ValidateDateTime(string typeName, CustomField customField, string data)
    {
        // Which strings parse depends on the current culture's date formats; the parsed value
        // itself is discarded.
        if (DateTime.TryParse(data, out _))
        {
            return (true, null);
        }

        return (false, new ValidationError
        {
            Title = "Invalid Input",
            Details = typeName + " - " + customField.RemoteId + " value is invalid",
            ErrorCode = ErrorCodes.InvalidInput
        });
    }

    /// <summary>
    /// Comparison is case-sensitive, so "red" fails against an option "Red". An empty
    /// PickListValues makes every value that reaches this check fail.
    /// </summary>
    private static (bool, ValidationError?) ValidatePickList(string typeName, CustomField customField, string data)
    {
        // The value must equal one option's Value exactly, so a part of an option such as "Re"
        // for "Red", or an empty string, fails.
        if (customField.PickListValues.Any(plv => plv.Value == data))
        {
            return (true, null);
        }
        
        return (false, new ValidationError
        {
            Title = "Invalid Input",
            Details = typeName + " - " + customField.RemoteId + " value is invalid",
            ErrorCode = ErrorCodes.InvalidInput
        });
    }

    private static (bool, ValidationError?) ValidateText(string typeName, CustomField customField, string data)
    {
        // Length is counted in UTF-16 chars and the limit is inclusive: with FieldLength 5,
        // "Hello" passes and "Hello!" fails. A null FieldLength allows any length, including "".
        if (customField.FieldLength != null && data.Length > customField.FieldLength)
        {
            return (false, new ValidationError
            {
                Title = "Invalid Input",
                Details = $"{typeName} - {customField.RemoteId} length should be less than {customField.FieldLength}",
                ErrorCode = ErrorCodes.InvalidInput
            });
        }

        return (true, null);
    }
}
