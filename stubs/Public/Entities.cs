// Stand-in for the platform: API attribute and result types.
using System;

namespace Cloud.Public
{
    /// <summary>
    /// 标记业务类（说明）和 API 方法（API 名称、说明）。
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class ApiAttrAttribute : Attribute
    {
        public ApiAttrAttribute(string description)
        {
            Description = description;
        }

        public ApiAttrAttribute(string apiName, string description)
        {
            ApiName = apiName;
            Description = description;
        }

        public string ApiName { get; private set; }
        public string Description { get; private set; }
    }

    /// <summary>
    /// API 返回结果；Code 非 0 时为错误，MessageInfo 为错误信息。
    /// </summary>
    public class CloudDataEntity
    {
        public int Code { get; set; }
        public object Data { get; set; }
        public int RecordCount { get; set; }
        public int Tag { get; set; }
        public string MessageInfo { get; set; }
        public object Fields { get; set; }
    }

    /// <summary>
    /// 表格列。
    /// </summary>
    public class CloudFieldEntity
    {
        public CloudFieldEntity(int fieldId, string fieldName, string caption, int width, string groupName,
            string summary, bool visible, bool readOnly, int sort)
        {
            FieldId = fieldId;
            FieldName = fieldName;
            Caption = caption;
            Width = width;
            GroupName = groupName;
            Summary = summary;
            Visible = visible;
            ReadOnly = readOnly;
            Sort = sort;
        }

        public int FieldId { get; set; }
        public string FieldName { get; set; }
        public string Caption { get; set; }
        public int Width { get; set; }
        public string GroupName { get; set; }
        public string Summary { get; set; }
        public bool Visible { get; set; }
        public bool ReadOnly { get; set; }
        public int Sort { get; set; }
    }
}

namespace Cloud.Public.Exceptions
{
    /// <summary>
    /// 结束当前调用的业务错误，带错误码。
    /// </summary>
    public class CloudException : Exception
    {
        public CloudException(int code, string message) : base(message)
        {
            Code = code;
        }

        public int Code { get; private set; }
    }
}

namespace Cloud.Public.Entity
{
    public class ResultException : Cloud.Public.Exceptions.CloudException
    {
        public ResultException(string message) : base(400, message)
        {
        }
    }
}

namespace Cloud.Public.Common
{
    public enum EnumErrorCode
    {
        EC_Param_NotNull = 301
    }
}

namespace Cloud.Public.Domain
{
    /// <summary>
    /// 当前用户对当前菜单的权限（来自参数 user_menu_power）。
    /// </summary>
    public class MenuPower
    {
        public int itemid { get; set; }
        public bool byViewcost { get; set; }
        public bool byViewpirce { get; set; }
    }
}
