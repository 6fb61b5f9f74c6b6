/*
 * Converts TimeSpan and nullable TimeSpan values to and from JSON strings. Reading parses with
 * TimeSpan.TryParse under the current culture, and writing uses the invariant "c" format, so 1 day
 * 2 hours 30 minutes becomes "1.02:30:00". Input that cannot be parsed gives zero in the plain
 * converter and null in the nullable one.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Converters
{
    public class TimeSpanJsonConverter : JsonConverter<TimeSpan>
    {
        public override TimeSpan Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // GetString throws for number or other non-string tokens. A JSON null gives a null
            // string, which TryParse rejects, so the result is TimeSpan.Zero.
            var str = reader.GetString();

            // Support "14:30:00" format
            return TimeSpan.TryParse(str, out var timeSpan)
                ? timeSpan
                : TimeSpan.Zero;
        }

        public override void Write(Utf8JsonWriter writer, TimeSpan value, JsonSerializerOptions options)
        {
            // Serialize back to "14:30:00" format
            writer.WriteStringValue(value.ToString("c"));
        }
    }

    public class NullableTimeSpanJsonConverter : JsonConverter<TimeSpan?>
    {
        public override TimeSpan? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null)
                return null;

            var str = reader.GetString();
            return TimeSpan.TryParse(str, out var timeSpan)
                ? timeSpan
                : null;
        }

        public override void Write(Utf8JsonWriter writer, TimeSpan? value, JsonSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStringValue(value.Value.ToString("c"));
        }
    }
}
