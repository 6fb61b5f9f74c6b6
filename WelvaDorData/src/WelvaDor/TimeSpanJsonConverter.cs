// WelvaDor.Data/Models/TimeSpanJsonConverter.cs

using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace WelvaDor;

/// <summary>
/// Works like the nullable converter, except that text it cannot read becomes TimeSpan.Zero instead
/// of null.
/// </summary>
public class TimeSpanJsonConverter : JsonConverter<TimeSpan>
{
    public override TimeSpan Read(
      ref Utf8JsonReader reader,
      Type typeToConvert,
      JsonSerializerOptions options)
    {
        // A null or unparsable string such as "abc" gives TimeSpan.Zero; parsing uses the current
        // culture.
        if (TimeSpan.TryParse(reader.GetString(), out var timeSpan))
            return timeSpan;
        else
            return TimeSpan.Zero;  // Default value if parsing fails
    }

    /// <summary>
    /// Writes the constant format, so 1.02:03:04.5 writes "1.02:03:04.5000000".
    /// </summary>
    public override void Write(
      Utf8JsonWriter writer,
      TimeSpan value,
      JsonSerializerOptions options)
    => writer.WriteStringValue(value.ToString("c"));
}
