using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Reef
{
    /// <summary>
    /// Reads and writes dates as milliseconds since the Unix epoch (UTC), for DateTime, DateTime? and List&lt;DateTime&gt;.
    /// Dates read are returned in local time.
    /// </summary>
    public class DateMillisecondsJsonConverter : JsonConverter
    {
        private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long ToMilliseconds(DateTime date)
        {
            return (long)(date.ToUniversalTime() - EPOCH).TotalMilliseconds;
        }

        public static DateTime FromMilliseconds(long milliseconds)
        {
            return EPOCH.AddMilliseconds(milliseconds).ToLocalTime();
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTime) || objectType == typeof(DateTime?) || objectType == typeof(List<DateTime>);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
            }
            else if (value is DateTime)
            {
                writer.WriteValue(ToMilliseconds((DateTime)value));
            }
            else
            {
                writer.WriteStartArray();
                foreach (DateTime date in (IEnumerable<DateTime>)value)
                {
                    writer.WriteValue(ToMilliseconds(date));
                }
                writer.WriteEndArray();
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return objectType == typeof(DateTime) ? (object)DateTime.MinValue : null;
            }

            if (reader.TokenType == JsonToken.StartArray)
            {
                var dates = new List<DateTime>();
                while (reader.Read() && reader.TokenType != JsonToken.EndArray)
                {
                    dates.Add(FromMilliseconds(Convert.ToInt64(reader.Value)));
                }
                return dates;
            }

            return FromMilliseconds(Convert.ToInt64(reader.Value));
        }
    }
}
