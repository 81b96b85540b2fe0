using Newtonsoft.Json;
using System.Collections.Generic;

// In namespace Domino (not Domino.Utility.Extensions): callers in Domino.* that also import Newtonsoft.Json
// find this class through their enclosing namespace before Newtonsoft.Json.JsonConverter.
namespace Domino
{
    /// <summary>
    /// ذخیره و بازیابی لیست ها به صورت رشته json
    /// </summary>
    public static class JsonConverter
    {
        public static string ListToJson<T>(this List<T> list, JsonSerializerSettings settings = null)
        {
            return JsonConvert.SerializeObject(list, settings);
        }

        public static List<T> ListFromJson<T>(this string json, JsonSerializerSettings settings = null)
        {
            if (string.IsNullOrWhiteSpace(json))
                return new List<T>();

            return JsonConvert.DeserializeObject<List<T>>(json, settings) ?? new List<T>();
        }
    }
}
