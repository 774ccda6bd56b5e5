/*
 * A Json.NET converter for double and nullable double. When writing, it formats finite values with
 * the overridable Format pattern and emits the text as a raw JSON number. When reading, it
 * converts the token back using the invariant culture.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Writes doubles with at most three decimals (milliseconds for times), in the invariant
    /// culture. NaN and infinities are left to the serializer's own handling.
    /// </summary>
    public class DoubleFormatConverter : JsonConverter
    {
        /// <summary>
        /// Derived converters override this pattern to change precision: "0.###" turns 1.23456 into
        /// 1.235 and 2.0 into 2.
        /// </summary>
        protected virtual string Format => "0.###";

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(double) || objectType == typeof(double?);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            double d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            if (double.IsNaN(d) || double.IsInfinity(d))
            {
                writer.WriteValue(d);
                return;
            }

            // A raw value is written unquoted, so the formatted text appears as a JSON number
            // rather than a string.
            writer.WriteRawValue(d.ToString(Format, CultureInfo.InvariantCulture));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                // A JSON null becomes null for double? but 0.0 for double, which cannot hold null.
                return objectType == typeof(double?) ? null : (object)0.0;
            }

            return Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
        }
    }
}
