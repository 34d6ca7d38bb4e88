/*
 * Lets Newtonsoft.Json store Color values as hex strings, writing them with ToHexString and
 * reading them with Color.TryParse. A JSON null reads back as Color(0, 0, 0, 255), not null. A
 * non-string token or an unparsable string raises a FormatException.
 */
using RALRAREX.Application.Model.Primitives;
using Newtonsoft.Json;
using System;

namespace RALRAREX.Application.Serializers
{
    class JsonColorConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Color);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return new Color(0, 0, 0, 255);
            }

            if (reader.TokenType != JsonToken.String)
            {
                throw new FormatException($"'{reader.TokenType}' kann nicht in eine Farbe umgewandelt werden.");
            }

            string hexColor = (string)reader.Value;
            if (!Color.TryParse(hexColor, out var color))
            {
                throw new FormatException($"'{hexColor}' konnte nicht in eine Farbe umgewandelt werden.");
            }
            return color;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A null object is written as JSON null, which ReadJson then turns into the fixed
            // color above.
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            Color color = (Color)value;
            writer.WriteValue(color.ToHexString());
        }
    }
}
