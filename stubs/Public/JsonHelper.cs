// Stand-in for the platform: JSON conversion on Newtonsoft.Json.
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cloud.Public
{
    public static class JsonHelper
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            DateFormatString = "yyyy-MM-dd HH:mm:ss",
            FloatParseHandling = FloatParseHandling.Decimal
        };

        public static string ModelToJson<T>(T model)
        {
            return JsonConvert.SerializeObject(model, settings);
        }

        public static T JsonToModel<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, settings);
        }

        public static DbObject JsonToDbObject(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return new DbObject();
            return ToDbObject(JObject.Parse(json));
        }

        public static DbArray JsonToDbArray(string json)
        {
            var array = new DbArray();
            if (string.IsNullOrWhiteSpace(json)) return array;
            foreach (JToken item in JArray.Parse(json))
            {
                array.Add(ToDbObject((JObject)item));
            }
            return array;
        }

        private static DbObject ToDbObject(JObject obj)
        {
            var item = new DbObject();
            foreach (var prop in obj.Properties())
            {
                item[prop.Name] = ToValue(prop.Value);
            }
            return item;
        }

        /// <summary>
        /// JSON 值转为普通值；对象和数组保留为 JSON 文本。
        /// </summary>
        public static object ToValue(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                case JTokenType.Object:
                case JTokenType.Array:
                    return token.ToString(Formatting.None);
                case JTokenType.Date:
                    return ((DateTime)token).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
