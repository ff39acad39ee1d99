/*
 * Normalizes nullable DateTime values to UTC on both JSON read and write. Null tokens map to null
 * and back. A value of Unspecified kind is relabeled as UTC without shifting its clock time, and
 * Local values are shifted with ToUniversalTime.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CYVITIX.Service.Base.Converters
{
    /// <summary>
    /// Converts nullable DateTimes to UTC
    /// </summary>
    public class UtcNullableDateTimeConverter : JsonConverter<DateTime?>
    {
        /// <inheritdoc />
        public override DateTime? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null)
            {
                return null;
            }

            // GetDateTime throws if the token is not a string in a supported ISO 8601 format.
            var dateTime = reader.GetDateTime();
            // A value of 10:00 with Unspecified kind stays 10:00 and becomes UTC, while a Local
            // 10:00 at UTC+2 becomes 08:00 UTC.
            return dateTime.Kind == DateTimeKind.Unspecified
                ? DateTime.SpecifyKind(dateTime, DateTimeKind.Utc)
                : dateTime.ToUniversalTime();
        }

        public override void Write(Utf8JsonWriter writer, DateTime? value, JsonSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            var dateTime = value.Value.Kind == DateTimeKind.Unspecified
                ? DateTime.SpecifyKind(value.Value, DateTimeKind.Utc)
                : value.Value.ToUniversalTime();

            // The value now has Utc kind, so the written ISO 8601 string ends in Z.
            writer.WriteStringValue(dateTime);
        }
    }
}
