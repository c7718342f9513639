/*
 * Builds the column layout of a style-by-size crosstab detail report for transfer documents, and
 * supplies the query that fills it. GetSubCrossFields picks a base column set from self.MenuId. It
 * then adds price, cost, comment, weight and custom style columns according to menu permissions, a
 * system parameter and a request flag. Every collected field is registered as a group field, field
 * 1006 (size) becomes the cross axis and field 1007 (quantity) the summed value. The report points
 * at "Query", which validates the document id and returns DAMoveSell.insertCrossSubdata for it.
 */
using System.Collections.Generic;

using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.Exceptions;
using Cloud.Public.BusinessLogic.report;

using BRARINO.Move.DataAccess;

namespace BRARINO.Move.BusinessLogic
{
    [ApiAttr("跨区调拨管理二维明细查询")]
    public class BLMsellFields : BaseBusiness
    {
        [ApiAttr("business.move.sub.msellfields.get", "获取跨区调拨管理二维明细查询")]
        public CloudDataEntity GetSubCrossFields()
        {
            CloudDataEntity result = new CloudDataEntity();
            DefineReportRegister report_fields1 = new DefineReportRegister();
            // bycross together with the CrossSummany type makes the report a crosstab rather than
            // a flat list.
            report_fields1.bycross = true;
            report_fields1.report_type = EnumDefineReport.CrossSummany;

            CustomReportFieldsArray Fields = new CustomReportFieldsArray();
            // Menu 2001009 shows the receiving-side current price and amount (get_x_price,
            // getxpsums). It adds only the settlement amount when prices may be viewed.
            if (self.MenuId == 2001009)     //分公司库存查询
            {
                // In every branch, the size column uses the aggregate max(tb.size_order) in the
                // slot where other group columns repeat their own column name. Quantity and amount
                // columns are Cross kind, while prices are Group kind.
                Fields.AddRange(new CustomReportFields[] { 
                new CustomReportFields(1001, 0, "tb.styleid", "款式编号", 100, EnumFieldSummany.Group, "tb.styleid", 
                    true, true,  false, true, "",""),
                new CustomReportFields(1002, 0, "tb.style_name", "款式名称", 110,EnumFieldSummany.Group, "tb.style_name", 
                    true, true,  false,  "", ""),
                new CustomReportFields(1003, 0, "tb.style_help", "助记码", 100, EnumFieldSummany.Group,  "tb.style_help",
                    true, true,  false,  "", ""),
                new CustomReportFields(1004, 0, "tb.colorid", "颜色编号", 80, EnumFieldSummany.Group, "tb.colorid",
                    true, true,  false, true, "", ""),
                new CustomReportFields(1005, 0, "tb.color_name", "颜色名称", 80, EnumFieldSummany.Group, "tb.color_name",
                    true, true,  false,  "", ""),
                new CustomReportFields(1006, 0, "tb.sizeid", "款式尺码", 60, EnumFieldSummany.Group, "max(tb.size_order)",
                    true, true, false, "", ""),
                new CustomReportFields(1007, 0, "tb.nums", "数量", 60, EnumFieldSummany.Cross, "", 
                    false, false, true, "", ""),
                new CustomReportFields(1008, 0, "tb.get_x_price", "现价", 60, EnumFieldSummany.Group, "",
                    false, false,  true, "", ""),
                new CustomReportFields(1011, 0, "tb.getxpsums", "现价金额", 80, EnumFieldSummany.Cross, "",
                    false, false, true, "", "")
                });

                // byViewpirce is the menu permission that gates settlement prices and amounts.
                // Without it, only current prices are listed.
                if (self.GetMenuPower.byViewpirce)
                {
                    Fields.Add(new CustomReportFields(1011, 0, "tb.getspsums", "结算金额", 80, EnumFieldSummany.Cross, "",
                     false, false, true, "", ""));
                }
            }
            else if (self.MenuId == 1022006 || self.MenuId == 3001037)   //跨区调拨发货管理、门店进销存
            {
                Fields.AddRange(new CustomReportFields[] { 
                new CustomReportFields(1001, 0, "tb.styleid", "款式编号", 100, EnumFieldSummany.Group, "tb.styleid", 
                    true, true,  false, true, "",""),
                new CustomReportFields(1002, 0, "tb.style_name", "款式名称", 110,EnumFieldSummany.Group, "tb.style_name", 
                    true, true,  false,  "", ""),
                new CustomReportFields(1003, 0, "tb.style_help", "助记码", 100, EnumFieldSummany.Group,  "tb.style_help",
                    true, true,  false,  "", ""),
                new CustomReportFields(1004, 0, "tb.colorid", "颜色编号", 80, EnumFieldSummany.Group, "tb.colorid",
                    true, true,  false, true, "", ""),
                new CustomReportFields(1005, 0, "tb.color_name", "颜色名称", 80, EnumFieldSummany.Group, "tb.color_name",
                    true, true,  false,  "", ""),
                new CustomReportFields(1006, 0, "tb.sizeid", "款式尺码", 60, EnumFieldSummany.Group, "max(tb.size_order)",
                    true, true, false, "", ""),
                new CustomReportFields(1007, 0, "tb.nums", "数量", 60, EnumFieldSummany.Cross, "", 
                    false, false, true, "", ""),
                new CustomReportFields(1008, 0, "tb.get_x_price", "现价", 60, EnumFieldSummany.Group, "",
                    false, false,  true, "", ""),
                new CustomReportFields(1011, 0, "tb.getxpsums", "现价金额", 80, EnumFieldSummany.Cross, "",
                    false, false,  true, "", "")
                });

                if (self.GetMenuPower.byViewpirce)
                {
                    Fields.AddRange(new CustomReportFields[] { 
                    new CustomReportFields(1009, 0, "tb.get_s_price", "结算价", 60, EnumFieldSummany.Group, "",
                        false, false,  true, "", ""),
                    new CustomReportFields(1010, 0, "tb.get_discount", "折扣", 60, EnumFieldSummany.Group, "",
                        false, false,  true, "", ""),
                    new CustomReportFields(1012, 0, "tb.getspsums", "结算金额", 80, EnumFieldSummany.Cross, "",
                        false, false, true, "", "")
                    });
                }
            }
            else if (self.MenuId == 1022005)    //跨区调拨通知管理
            {
                Fields.AddRange(new CustomReportFields[] { 
                new CustomReportFields(1001, 0, "tb.styleid", "款式编号", 100, EnumFieldSummany.Group, "tb.styleid", 
                    true, true,  false, true, "",""),
                new CustomReportFields(1002, 0, "tb.style_name", "款式名称", 110,EnumFieldSummany.Group, "tb.style_name", 
                    true, true,  false,  "", ""),
                new CustomReportFields(1003, 0, "tb.style_help", "助记码", 100, EnumFieldSummany.Group,  "tb.style_help",
                    true, true,  false,  "", ""),
                new CustomReportFields(1004, 0, "tb.colorid", "颜色编号", 80, EnumFieldSummany.Group, "tb.colorid",
                    true, true,  false, true, "", ""),
                new CustomReportFields(1005, 0, "tb.color_name", "颜色名称", 80, EnumFieldSummany.Group, "tb.color_name",
                    true, true,  false,  "", ""),
                new CustomReportFields(1006, 0, "tb.sizeid", "款式尺码", 60, EnumFieldSummany.Group, "max(tb.size_order)",
                    true, true, false, "", ""),
                new CustomReportFields(1007, 0, "tb.nums", "数量", 60, EnumFieldSummany.Cross, "", 
                    false, false, true, "", ""),
                new CustomReportFields(1008, 0, "tb.x_price", "现价", 60, EnumFieldSummany.Group, "",
                    false, false,  true, "", ""),
                new CustomReportFields(1010, 0, "tb.xpsums", "现价金额", 80, EnumFieldSummany.Cross, "",
                    false, false, true, "", "")
                });

                // With price permission, the notice menu shows both sides at once: discount,
                // s_price and spsums, and the receiving get_discount, get_s_price and getspsums.
                if (self.GetMenuPower.byViewpirce)
                {
                    Fields.AddRange(new CustomReportFields[] { 
                    new CustomReportFields(1010, 0, "tb.discount", "折扣", 60, EnumFieldSummany.Group, "",
                        false, false,  true, "", ""),
                    new CustomReportFields(1010, 0, "tb.s_price", "结算价", 60, EnumFieldSummany.Group, "",
                        false, false,  true, "", ""),
                    new CustomReportFields(1010, 0, "tb.spsums", "结算金额", 80, EnumFieldSummany.Cross, "",
                        false, false, true, "", ""),
                    new CustomReportFields(1010, 0, "tb.get_discount", "收货折扣", 60, EnumFieldSummany.Group, "",
                        false, false,  true, "", ""),

                    new CustomReportFields(1010, 0, "tb.get_s_price", "收货结算价", 80, EnumFieldSummany.Group, "",
                        false, false,  true, "", ""),

                    new CustomReportFields(1010, 0, "tb.getspsums", "收货金额", 80, EnumFieldSummany.Cross, "",
                        false, false,  true, "", "")
                    });
                }
            }
            else        //跨区调拨发货，预约，委外折入单子
            {
                Fields.AddRange(new CustomReportFields[] { 
                new CustomReportFields(1001, 0, "tb.styleid", "款式编号", 100, EnumFieldSummany.Group, "tb.styleid", 
                    true, true,  false, true, "",""),
                new CustomReportFields(1002, 0, "tb.style_name", "款式名称", 110,EnumFieldSummany.Group, "tb.style_name", 
                    true, true,  false,  "", ""),
                new CustomReportFields(1003, 0, "tb.style_help", "助记码", 100, EnumFieldSummany.Group,  "tb.style_help",
                    true, true,  false,  "", ""),
                new CustomReportFields(1004, 0, "tb.colorid", "颜色编号", 80, EnumFieldSummany.Group, "tb.colorid",
                    true, true,  false, true, "", ""),
                new CustomReportFields(1005, 0, "tb.color_name", "颜色名称", 80, EnumFieldSummany.Group, "tb.color_name",
                    true, true,  false,  "", ""),
                new CustomReportFields(1006, 0, "tb.sizeid", "款式尺码", 60, EnumFieldSummany.Group, "max(tb.size_order)",
                    true, true, false, "", ""),
                new CustomReportFields(1007, 0, "tb.nums", "数量", 60, EnumFieldSummany.Cross, "", 
                    false, false, true, "", ""),
                new CustomReportFields(1008, 0, "tb.x_price", "现价", 60, EnumFieldSummany.Group, "",
                    false, false,  true, "", ""),
                new CustomReportFields(1009, 0, "tb.s_price", "结算价", 60, EnumFieldSummany.Group, "",
                    false, false,  true, "", ""),
                new CustomReportFields(1010, 0, "tb.discount", "折扣", 60, EnumFieldSummany.Group, "",
                    false, false,  true, "", ""),
                new CustomReportFields(1011, 0, "tb.xpsums", "现价金额", 80, EnumFieldSummany.Cross, "",
                    false, false, true, "", ""),
                new CustomReportFields(1012, 0, "tb.spsums", "结算金额", 80, EnumFieldSummany.Cross, "",
                    false, false, true, "", "")
                });
            }

            // Cost price and cost amount depend only on byViewcost, whichever menu is open.
            if (self.GetMenuPower.byViewcost)
            {
                Fields.Add(new CustomReportFields(1013, 0, "tb.j_cost", "成本价", 80, EnumFieldSummany.Group, "",
                    false, false, true, "", ""));
                Fields.Add(new CustomReportFields(1014, 0, "tb.jhsums", "成本金额", 80, EnumFieldSummany.Cross, "",
                    false, false, true, "", ""));
            }

            // The per-style document comment column is added for every menu.
            Fields.AddRange(new CustomReportFields[] { 
                new CustomReportFields(1015, 0, "tb.bill_style_comment", "单据款式备注", 100, EnumFieldSummany.Group, "tb.bill_style_comment",
                    true, true,  false, true, "","")
            });

            // Style weight appears only on these four menus, and only when system parameter
            // P1022005 is true. Both conditions must hold.
            if (self.MenuId == 1022003 || self.MenuId == 1022005 || self.MenuId == 2001006 || self.MenuId == 2001008)    //跨区调拨管理、跨区调拨通知、分公司门店接口查询[调出单子查询]                                               
            {
                if (self.SystemParams.GetBoolean("P1022005"))
                {
                    Fields.AddRange(new CustomReportFields[] { 
                        new CustomReportFields(1016, 0, "tb.st_weight", "款式克重", 100, EnumFieldSummany.Group, "tb.st_weight",
                        true, true, false, true, "","")
                     });
                }
            }

            // Custom style attribute columns, prefixed with the tb alias, are appended when
            // CheckParameter accepts the request's filter_styleattr_visible parameter.
            if (self.Params.CheckParameter("filter_styleattr_visible"))
            {
                BLReportBaseFieldsAttr GetFields = new BLReportBaseFieldsAttr();//获取款式自定字段
                Fields.AddRange(GetFields.GetStyleFields("tb", true));
            }

            // Every field collected above, including the cross and summary candidates, is
            // registered as a group field before the axis and value are picked out of it.
            report_fields1.AddGroupFields(Fields);

            // The size column is looked up by id 1006 to form the crosstab's columns. Each menu
            // branch adds 1006, so the lookup depends on that id staying in every branch.
            report_fields1.AddCrossFields(new CustomReportFields[] 
            { 
                Fields.GetCrossItem(1006) 
            });

            // Quantity, id 1007, is the value summed in each style-colour-size cell. Like 1006, it
            // is present in every menu branch.
            report_fields1.AddSummanyFields(new CustomReportFields[] 
            { 
                Fields.GetSummanyItem(1007), 
            });
            
            // The data method is named as a string and matches the Query method below.
            report_fields1.report_query = "Query";

            result.Data = JsonHelper.ModelToJson(report_fields1);

            return result;
        }

        /// <summary>
        /// The id is validated as a required string before a connection is opened. The data-access
        /// result is put into Data as returned, with no JSON conversion here, unlike the other
        /// methods in these classes.
        /// </summary>
        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();
            string forid = self.Get("id").Value;
            self.CheckStringParams("单据编号", forid, true, 301);
            using (DbBase db = self.GetDbBase())
            {
                DAMoveSell DAMove = new DAMoveSell();
                result.Data = DAMove.insertCrossSubdata(db, forid);
            }
            return result;
        }
    }
}
