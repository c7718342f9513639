// Stand-in for the platform: request parameters (CloudParameter, CloudParamEntity, CloudDataType).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cloud.Public
{
    public enum CloudDataType
    {
        String = 0,
        DataTypeString = String,
        Int32 = 1,
        BoolType = 2
    }

    /// <summary>
    /// 一个请求参数，值为字符串。
    /// </summary>
    public class CloudParameter
    {
        public CloudParameter()
        {
        }

        public CloudParameter(string key, string value, CloudDataType dataType, string caption = "")
        {
            Key = key;
            Value = value;
            DataType = dataType;
            Caption = caption;
        }

        public string Key { get; set; }
        public string Value { get; set; }
        public CloudDataType DataType { get; set; }
        public string Caption { get; set; }

        public string AsString
        {
            get { return Value; }
        }

        [JsonIgnore]
        public int AsInt32
        {
            get { return ToInt32(); }
        }

        [JsonIgnore]
        public bool AsBoolean
        {
            get { return new DbObject("v", Value).GetBoolean("v"); }
        }

        [JsonIgnore]
        public DateTime AsDateTime
        {
            get { return ToDateTime(); }
        }

        public int ToInt32()
        {
            return new DbObject("v", Value).GetInt32("v");
        }

        public DateTime ToDateTime()
        {
            return new DbObject("v", Value).GetDateTime("v");
        }
    }

    /// <summary>
    /// 一次请求的全部参数。
    /// </summary>
    public class CloudParamEntity
    {
        public List<CloudParameter> Items { get; set; } = new List<CloudParameter>();

        /// <summary>
        /// 取参数；不存在时新增一个空参数。
        /// </summary>
        public CloudParameter this[string key]
        {
            get
            {
                CloudParameter item = Find(key);
                if (item == null)
                {
                    item = new CloudParameter(key, "", CloudDataType.String);
                    Items.Add(item);
                }
                return item;
            }
        }

        public CloudParameter Find(string key)
        {
            return Items.FirstOrDefault(i => string.Equals(i.Key, key, StringComparison.OrdinalIgnoreCase));
        }

        public void Set(string key, string value, CloudDataType dataType)
        {
            CloudParameter item = this[key];
            item.Value = value;
            item.DataType = dataType;
        }

        /// <summary>
        /// 参数存在且为真。
        /// </summary>
        public bool CheckParameter(string key)
        {
            CloudParameter item = Find(key);
            return item != null && item.AsBoolean;
        }

        /// <summary>
        /// 由请求的扁平 JSON 对象生成参数；非字符串值保留其 JSON 文本。
        /// </summary>
        public static CloudParamEntity FromJson(string json)
        {
            var entity = new CloudParamEntity();
            if (string.IsNullOrWhiteSpace(json)) return entity;
            foreach (var prop in JObject.Parse(json).Properties())
            {
                string value = prop.Value.Type == JTokenType.String ? (string)prop.Value
                    : prop.Value.Type == JTokenType.Null ? null
                    : Convert.ToString(JsonHelper.ToValue(prop.Value), CultureInfo.InvariantCulture);
                entity.Items.Add(new CloudParameter(prop.Name, value, CloudDataType.String));
            }
            return entity;
        }
    }
}
