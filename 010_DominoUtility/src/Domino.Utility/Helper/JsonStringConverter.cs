using System;
using Domino.Utility.Extensions;
using Newtonsoft.Json;

namespace Domino.Utility.Helper
{
    /// <summary>
    /// پاکسازی رشته های ورودی وب سرویس ها (یکسانسازی ی و ک و ارقام، حذف تگ های مضر) هنگام خواندن json
    /// </summary>
    public class JsonStringConverter : Newtonsoft.Json.JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            return Convert.ToString(reader.Value).CleanInput();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue((string)value);
        }
    }
}
