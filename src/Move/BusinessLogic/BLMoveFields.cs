/*
 * Builds the field lists and report definitions for the transfer query screens and returns them as
 * JSON in CloudDataEntity.Data. The plain field lists come from DAFieldsMove and are trimmed
 * according to the caller's menu item id, and in one case also the P1022005 system parameter. The
 * cross detail definition builds a CustomReportFields array, adding cost, weight and style
 * attribute columns when the menu power and parameters allow. It then names Query as the method
 * that loads the rows. Query takes a bill id from the request and loads the data through DAMove
 * inside a disposable database scope.
 */
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using Cloud.Public.DataAccess.fields;
using Cloud.Public.BusinessLogic.report;
using BRARINO.Move.DataAccess;
namespace BRARINO.Move.BusinessLogic
{
    [ApiAttrAttribute("调拨界面字段业务管理")]
    public class BLMoveFields : BaseBusiness
    {
        [ApiAttrAttribute("business.moveplan.qfields.get","获取调拨通知单查询界面字段列表")]
        public CloudDataEntity GetMovePlanFields()
        {
            CloudDataEntity result = new CloudDataEntity();
            DAFieldsMove da = new DAFieldsMove();
            result.Data = JsonHelper.ModelToJson(da.GetMovePlanqFields());
            return result;
        }
        [ApiAttrAttribute("business.move.qfields.get", "获取调拨单查询界面字段列表")]
        public CloudDataEntity GetMoveFields()
        {
            CloudDataEntity result = new CloudDataEntity();
            DAFieldsMove da = new DAFieldsMove();
            List<CloudFieldEntity> fieldList = da.GetMoveqFields();
            // The item id is read from the user_menu_power request value's JSON. Items 1022003,
            // 1022005, 2001006 and 2001008 keep field 190001, and every other item loses it.
            int itemId = JsonHelper.JsonToDbObject(self.Get("user_menu_power").Value).GetInt32("itemid");
            switch (itemId)
            {
                case 1022003: break;
                case 1022005: break;
                case 2001006: break;
                default:
                    if (itemId != 2001008)
                    {
                        fieldList.Remove(fieldList.Find(j => j.FieldId == 190001));
                    }
                    break;
            }
            // A second gate applies even to the allowed menus: with P1022005 off, field 190001 is
            // removed. For itemId 1022003 with the parameter off, it is removed here. For itemId
            // 3000000 it was already removed above, so Find matches nothing and this Remove leaves
            // the list unchanged.
            if (!self.SystemParams.GetBoolean("P1022005"))
            {
                fieldList.Remove(fieldList.Find(j => j.FieldId == 190001));
            }
            result.Data = JsonHelper.ModelToJson(fieldList);
            return result;
        }
        [ApiAttrAttribute("business.movesell.qfields.get", "获取跨区调拨单查询界面字段列表")]
        public CloudDataEntity GetMoveSellFields()
        {
            CloudDataEntity result = new CloudDataEntity();
            DAFieldsMove da = new DAFieldsMove();
            List<CloudFieldEntity> fieldList = da.GetMoveSellqFields();
            // This uses the same menu gate as GetMoveFields but has no P1022005 check, so the
            // allowed menus keep field 190001 regardless of that parameter.
            int itemId = JsonHelper.JsonToDbObject(self.Get("user_menu_power").Value).GetInt32("itemid");
            switch (itemId)
            {
                case 1022003: break;
                case 1022005: break;
                case 2001006: break;
                default:
                    if (itemId != 2001008)
                    {
                        fieldList.Remove(fieldList.Find(j => j.FieldId == 190001));
                    }
                    break;
            }
            result.Data = JsonHelper.ModelToJson(fieldList);
            return result;
        }
        #region 仓存调拨管理二维明细查询
        [ApiAttrAttribute("business.move.sub.movefields.get", "获取仓店调拨管理二维明细查询")]
        public CloudDataEntity GetSubCrossFields()
        {
            CloudDataEntity result = new CloudDataEntity();
            DefineReportRegister def = new DefineReportRegister();
            // The definition is a grouped summary with a cross layout: rows are grouped by the
            // grid fields, and one field spreads out into columns.
            def.bycross = true;
            def.report_type = EnumDefineReport.SumGroupCross;
            CustomReportFieldsArray arry = new CustomReportFieldsArray();
            arry.AddRange(new CustomReportFields[]
            {
                new CustomReportFields(1001, 0, "tb.styleid", "款式编号", 100,EnumFieldSummany.Grid,"tb.styleid",true,true,false,true,"",""),
                new CustomReportFields(1002, 0, "tb.style_name","款式名称",110,EnumFieldSummany.Grid,"tb.style_name",true,true,false,"",""),
                new CustomReportFields(1003, 0, "tb.style_help", "助记码",100,EnumFieldSummany.Grid,"tb.style_help",true,true,false,"",""),
                new CustomReportFields(1004, 0, "tb.colorid", "颜色编号", 80,EnumFieldSummany.Grid,"tb.colorid",true,true,false,true,"",""),
                new CustomReportFields(1005, 0, "tb.color_name","颜色名称",80,EnumFieldSummany.Grid,"tb.color_name",true,true,false,"",""),
                new CustomReportFields(1006, 0, "tb.sizeid", "款式尺码", 60,EnumFieldSummany.Grid,"max(tb.size_order)",true,true,false,"",""),
                new CustomReportFields(1007, 0, "tb.nums","数量",60,EnumFieldSummany.Summany,"",false,false,true,"",""),
                new CustomReportFields(1008, 0, "tb.x_price", "现价", 60,EnumFieldSummany.Grid,"",false,false,true,"",""),
                new CustomReportFields(1009, 0, "tb.s_price","结算价",60,EnumFieldSummany.Grid,"",false,false,true,"",""),
                new CustomReportFields(1010, 0, "tb.discount", "折扣", 60,EnumFieldSummany.Grid,"",false,false,true,"",""),
                new CustomReportFields(1011, 0, "tb.xpsums","现价金额",80,EnumFieldSummany.Summany,"",false,false,true,"",""),
                new CustomReportFields(1012, 0, "tb.spsums","结算金额",80,EnumFieldSummany.Summany,"",false,false,true,"",""),
                new CustomReportFields(1017, 0, "tb.seatid","仓位",80,EnumFieldSummany.Grid,"",true,true,false,"",""),
            });
            // Cost price and cost amount are added only when the menu power permits viewing cost.
            // Cost amount is a summary column, and cost price is a plain grid column.
            if (self.GetMenuPower.byViewcost)
            {
                arry.Add(new CustomReportFields(1013, 0, "tb.j_cost", "成本价", 80, EnumFieldSummany.Grid, "", false, false, true, "", ""));
                arry.Add(new CustomReportFields(1014, 0, "tb.jhsums", "成本金额", 80, EnumFieldSummany.Summany, "", false, false, true, "", ""));
            }
            arry.AddRange(new CustomReportFields[]{
                new CustomReportFields(1015, 0, "tb.bill_style_comment", "单据款式备注", 100,EnumFieldSummany.Grid,"tb.bill_style_comment",true,true,false,true,"","")
            });
            // Unlike the field lists, this checks self.MenuId rather than the user_menu_power item
            // id. It allows the same four ids. Style weight is added only when P1022005 is also
            // on.
            if ((self.MenuId == 1022003 || self.MenuId == 1022005 || self.MenuId == 2001006) || self.MenuId == 2001008)
            {
                if (self.SystemParams.GetBoolean("P1022005"))
                {
                    arry.AddRange(new CustomReportFields[]
                    {
                        new CustomReportFields(1016, 0, "tb.st_weight","款式克重",100,EnumFieldSummany.Grid,"tb.st_weight",true,true,false,true,"","")
                    });
                }
            }
            if (self.Params.CheckParameter("filter_styleattr_visible"))
            {
                BLReportBaseFieldsAttr bl = new BLReportBaseFieldsAttr();
                // Style attribute fields are appended using the same "tb" alias as the fixed
                // fields, so they fit the same query.
                arry.AddRange(bl.GetStyleFields("tb", true));
            }
            // Group fields are registered first. GetCrossItem and GetSummanyItem then look fields
            // up by id inside arry, so ids 1006 and 1007 must stay in the array. Size (1006,
            // sorted by max(tb.size_order)) becomes the cross dimension, and quantity (1007) is
            // the summed value.
            def.AddGroupFields(arry);
            //交叉字段
            def.AddCrossFields(new CustomReportFields[] { arry.GetCrossItem(1006) });
            //汇总字段
            def.AddSummanyFields(new CustomReportFields[] { arry.GetSummanyItem(1007) });
            // This names the method on this class that the report calls to fetch its data, which
            // is Query below.
            def.report_query = "Query";
            result.Data = JsonHelper.ModelToJson(def);
            return result;
        }
        #endregion
        #region 仓存调拨管理二维明细查询
        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();
            string billid = self.Get("id").Value;
            // The bill id, labelled 单据编号, is checked by CheckStringParams with the flag true and
            // code 301 before any database work starts.
            self.CheckStringParams("单据编号", billid, true, 301);
            // The connection is disposed when the block ends, after insertCrossSubdata has
            // produced its result.
            using (DbBase db = self.GetDbBase())
            {
                DAMove da = new DAMove();
                result.Data = da.insertCrossSubdata(db, billid);
            }
            return result;
        }
        #endregion
    }
}
