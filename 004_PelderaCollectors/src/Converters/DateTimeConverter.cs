/*
 * A System.Text.Json converter that reads a DateTime from a JSON string and writes it back as UTC
 * text.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Peldera.Collectors.Converters
{
    public class DateTimeConverter : JsonConverter<DateTime>
    {
        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // DateTime.Parse uses the current culture; a JSON null throws
            // InvalidOperationException and unparseable text throws FormatException.
            return DateTime.Parse(reader.GetString() ?? throw new InvalidOperationException());
        }

        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
        {
            // Converts to UTC and writes whole seconds only; the unquoted Z is not a format
            // specifier, so it comes out as a literal Z.
            writer.WriteStringValue(value.ToUniversalTime().ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ssZ"));
        }
    }
}
