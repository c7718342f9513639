/*
 * Builds the two-dimensional (cross-tab) detail report for one transfer notice. GetSubCrossFields
 * returns a report definition as JSON, and that definition names Query as its data source through
 * report_query. The definition groups rows by style, colour and price columns, uses the size field
 * as the cross dimension and sums quantity. Query validates the notice id and returns the rows
 * from DAMovePlan.insertCrossSubdata, all within one database scope.
 */
namespace BRARINO.Move.BusinessLogic
{
    using Cloud.Public;
    using Cloud.Public.BusinessLogic.report;
    using Cloud.Public.Entity;
    using BRARINO.Move.DataAccess;
    using System.Collections.Generic;

    [ApiAttr("调拨通知管理二维明细查询")]
    public class BLMoveplanFields : BaseBusiness
    {
        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();
            string id = base.self.Get("id").Value;
            // The id is validated before the connection is opened.
            base.self.CheckStringParams("单据编号", id, true, 0x12d);
            using (DbBase db = base.self.GetDbBase())
            {
                DAMovePlan plan = new DAMovePlan();
                // The connection is disposed when the using block ends, so the call must finish
                // inside it.
                result.Data = plan.insertCrossSubdata(db, id);
            }
            return result;
        }

        [ApiAttr("business.move.sub.moveplanfields.get", "获取调拨通知管理二维明细查询")]
        public CloudDataEntity GetSubCrossFields()
        {
            CloudDataEntity result = new CloudDataEntity();
            DefineReportRegister item = new DefineReportRegister();
            // bycross marks the definition as a cross report.
            item.bycross = true;
            item.report_type = EnumDefineReport.销售;
            CustomReportFieldsArray array = new CustomReportFieldsArray();
            // Fields with the 分组 summary kind are grouping fields, and the three with 纵向求和 (nums,
            // xpsums, spsums) are summed. The size field passes max(tb.size_order) as its seventh
            // argument, where the other grouping fields repeat their own column. The styleid and
            // colorid fields call a constructor that takes one more boolean than the others.
            array.AddRange(new CustomReportFields[] { new CustomReportFields(0x3e9, 0, "tb.styleid", "款式编号", 100, EnumFieldSummany.分组, "tb.styleid", true, true, false, true, "", ""), new CustomReportFields(0x3ea, 0, "tb.style_name", "款式名称", 110, EnumFieldSummany.分组, "tb.style_name", true, true, false, "", ""), new CustomReportFields(0x3eb, 0, "tb.style_help", "助记码", 100, EnumFieldSummany.分组, "tb.style_help", true, true, false, "", ""), new CustomReportFields(0x3ec, 0, "tb.colorid", "颜色编号", 80, EnumFieldSummany.分组, "tb.colorid", true, true, false, true, "", ""), new CustomReportFields(0x3ed, 0, "tb.color_name", "颜色名称", 80, EnumFieldSummany.分组, "tb.color_name", true, true, false, "", ""), new CustomReportFields(0x3ee, 0, "tb.sizeid", "款式尺码", 60, EnumFieldSummany.分组, "max(tb.size_order)", true, true, false, "", ""), new CustomReportFields(0x3ef, 0, "tb.nums", "数量", 60, EnumFieldSummany.纵向求和, "", false, false, true, "", ""), new CustomReportFields(0x3f0, 0, "tb.x_price", "现价", 60, EnumFieldSummany.分组, "", false, false, true, "", ""), new CustomReportFields(0x3f1, 0, "tb.s_price", "结算价", 60, EnumFieldSummany.分组, "", false, false, true, "", ""), new CustomReportFields(0x3f2, 0, "tb.discount", "折扣", 60, EnumFieldSummany.分组, "", false, false, true, "", ""), new CustomReportFields(0x3f3, 0, "tb.xpsums", "现价金额", 80, EnumFieldSummany.纵向求和, "", false, false, true, "", ""), new CustomReportFields(0x3f4, 0, "tb.spsums", "结算金额", 80, EnumFieldSummany.纵向求和, "", false, false, true, "", "") });
            // The cost price and cost amount fields are in the definition only when the user's
            // menu power allows viewing cost, so users without it never receive those fields.
            if (base.self.GetMenuPower.byViewcost)
            {
                array.Add(new CustomReportFields(0x3f5, 0, "tb.j_cost", "成本价", 80, EnumFieldSummany.分组, "", false, false, true, "", ""));
                array.Add(new CustomReportFields(0x3f6, 0, "tb.jhsums", "成本金额", 80, EnumFieldSummany.纵向求和, "", false, false, true, "", ""));
            }
            array.AddRange(new CustomReportFields[] { new CustomReportFields(0x3f7, 0, "tb.bill_style_comment", "单据款式备注", 100, EnumFieldSummany.分组, "tb.bill_style_comment", true, true, false, true, "", "") });
            // Style attribute fields, aliased to "tb", are appended only when the
            // filter_styleattr_visible parameter is set.
            if (base.self.Params.CheckParameter("filter_styleattr_visible"))
            {
                BLReportBaseFieldsAttr attr = new BLReportBaseFieldsAttr();
                array.AddRange(attr.GetStyleFields("tb", true));
            }
            // Every field goes in as a group field, including size and quantity. The lookups that
            // follow find the cross field by id 0x3ee (tb.sizeid) and the summary field by id
            // 0x3ef (tb.nums), so both ids must stay in the array built above.
            item.AddGroupFields(array);
            item.AddCrossFields(new CustomReportFields[] { array.GetCrossItem(0x3ee) });
            item.AddSummanyFields(new CustomReportFields[] { array.GetSummanyItem(0x3ef) });
            // Names this class's Query method as the method that supplies the report rows.
            item.report_query = "Query";
            result.Data = JsonHelper.ModelToJson<DefineReportRegister>(item);
            return result;
        }
    }
}
