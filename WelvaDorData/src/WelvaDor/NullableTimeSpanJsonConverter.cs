/*
 * Converts nullable TimeSpan values to and from JSON strings. Writing emits null or the invariant
 * "c" format. Reading parses with the current culture and returns null for empty or unparsable
 * text. Reading calls GetString, so a JSON number token throws instead of yielding null.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace WelvaDor;

internal class NullableTimeSpanJsonConverter : JsonConverter<TimeSpan?>
{
    public override TimeSpan? Read(
      ref Utf8JsonReader reader,
      Type typeToConvert,
      JsonSerializerOptions options)
    {
        var text = reader.GetString();
        if (string.IsNullOrEmpty(text))
            return null;

        if (TimeSpan.TryParse(text, out var timeSpan))
            return timeSpan;

        return null;  // Default value if parsing fails
    }

    public override void Write(
      Utf8JsonWriter writer,
      TimeSpan? value,
      JsonSerializerOptions options)
    {
        if (!value.HasValue)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStringValue(value.Value.ToString("c"));
    }
}
