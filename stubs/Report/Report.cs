// Stand-in for the platform: report definitions (cross reports and their fields).
using System.Collections.Generic;
using Cloud.Public;

namespace Cloud.Public.BusinessLogic.report
{
    /// <summary>
    /// 字段汇总方式：分组列或求和列。
    /// </summary>
    public enum EnumFieldSummany
    {
        Grid = 0,
        Group = Grid,
        分组 = Grid,
        Summany = 1,
        Cross = Summany,
        纵向求和 = Summany
    }

    public enum EnumDefineReport
    {
        SumGroupCross = 1,
        CrossSummany = SumGroupCross,
        销售 = SumGroupCross
    }

    /// <summary>
    /// 报表字段。
    /// </summary>
    public class CustomReportFields
    {
        public CustomReportFields(int id, int parentId, string field, string caption, int width, EnumFieldSummany summany,
            string groupField, bool isGroup, bool isOrder, bool isSum, bool isKey, string format, string expression)
            : this(id, parentId, field, caption, width, summany, groupField, isGroup, isOrder, isSum, format, expression)
        {
            IsKey = isKey;
        }

        public CustomReportFields(int id, int parentId, string field, string caption, int width, EnumFieldSummany summany,
            string groupField, bool isGroup, bool isOrder, bool isSum, string format, string expression)
        {
            Id = id;
            ParentId = parentId;
            Field = field;
            Caption = caption;
            Width = width;
            Summany = summany;
            GroupField = groupField;
            IsGroup = isGroup;
            IsOrder = isOrder;
            IsSum = isSum;
            Format = format;
            Expression = expression;
        }

        public int Id { get; set; }
        public int ParentId { get; set; }
        public string Field { get; set; }
        public string Caption { get; set; }
        public int Width { get; set; }
        public EnumFieldSummany Summany { get; set; }
        public string GroupField { get; set; }
        public bool IsGroup { get; set; }
        public bool IsOrder { get; set; }
        public bool IsSum { get; set; }
        public bool IsKey { get; set; }
        public string Format { get; set; }
        public string Expression { get; set; }
    }

    public class CustomReportFieldsArray : List<CustomReportFields>
    {
        public CustomReportFields GetCrossItem(int id)
        {
            return Find(f => f.Id == id);
        }

        public CustomReportFields GetSummanyItem(int id)
        {
            return Find(f => f.Id == id);
        }
    }

    /// <summary>
    /// 报表定义：分组字段、交叉字段、汇总字段，以及取数方法名 report_query。
    /// </summary>
    public class DefineReportRegister
    {
        public bool bycross { get; set; }
        public EnumDefineReport report_type { get; set; }
        public string report_query { get; set; }
        public List<CustomReportFields> group_fields { get; set; } = new List<CustomReportFields>();
        public List<CustomReportFields> cross_fields { get; set; } = new List<CustomReportFields>();
        public List<CustomReportFields> summany_fields { get; set; } = new List<CustomReportFields>();

        public void AddGroupFields(CustomReportFieldsArray fields)
        {
            group_fields.AddRange(fields);
        }

        public void AddCrossFields(CustomReportFields[] fields)
        {
            cross_fields.AddRange(fields);
        }

        public void AddSummanyFields(CustomReportFields[] fields)
        {
            summany_fields.AddRange(fields);
        }
    }

    /// <summary>
    /// 款式自定义属性字段（表 b_styleattr 定义的 b_style 列）。
    /// </summary>
    public class BLReportBaseFieldsAttr
    {
        public IEnumerable<CustomReportFields> GetStyleFields(string alias, bool isGroup)
        {
            var fields = new List<CustomReportFields>();
            using (var db = new DbBase(ConfigHelper.GetValue("DbBase")))
            {
                foreach (DbObject row in db.QueryArray("select id, field, caption from b_styleattr order by id"))
                {
                    string field = alias + "." + row.GetString("field");
                    fields.Add(new CustomReportFields(row.GetInt32("id"), 0, field, row.GetString("caption"), 80,
                        EnumFieldSummany.Grid, isGroup ? field : "", isGroup, isGroup, false, "", ""));
                }
            }
            return fields;
        }
    }
}
