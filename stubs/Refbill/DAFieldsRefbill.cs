// Stand-in for the platform: field lists of the reference screens.
using System;
using System.Collections.Generic;
using Cloud.Public;

namespace Cloud.Public.DataAccess.fields
{
    /// <summary>
    /// 参照界面的通知单列表字段（business.moverz.tzdata.ref / business.msellrz.mselldata.ref 的列）。
    /// </summary>
    public class DAFieldsRefbill
    {
        public List<CloudFieldEntity> GetMoveFromMovePlan()
        {
            return PlanFields();
        }

        public List<CloudFieldEntity> GetMSellFromMovePlan()
        {
            return PlanFields();
        }

        private static List<CloudFieldEntity> PlanFields()
        {
            return new List<CloudFieldEntity>
            {
                new CloudFieldEntity(1, "code", "单据编号", 120, "单据", "COUNT", true, false, 0),
                new CloudFieldEntity(2, "bill", "手工单号", 100, "单据", "", true, false, 0),
                new CloudFieldEntity(3, "set_date", "发货日期", 90, "单据", "", true, false, 0),
                new CloudFieldEntity(4, "setdepot_name", "发货仓库", 120, "单据", "", true, false, 0),
                new CloudFieldEntity(5, "depot_name", "收货店铺", 120, "单据", "", true, false, 0),
                new CloudFieldEntity(6, "znums", "通知数量", 80, "单据", "SUM", true, false, 0),
                new CloudFieldEntity(7, "dfnums", "已发数量", 80, "单据", "SUM", true, false, 0),
                new CloudFieldEntity(8, "comment", "备注", 150, "单据", "", true, false, 0)
            };
        }
    }

    /// <summary>
    /// 参照生成的单据明细表格字段（business.moverz.tztomove.ref / business.msellrz.tztomove.ref 返回的列）。
    /// </summary>
    public class DAMemTableFields
    {
        public object GetRefMoveFromMovePlanFields()
        {
            return LineFields();
        }

        public object GetRefMSellFromMovePlanFields()
        {
            return LineFields();
        }

        private static List<CloudFieldEntity> LineFields()
        {
            return new List<CloudFieldEntity>
            {
                new CloudFieldEntity(1, "styleid", "款式编号", 100, "明细", "", true, false, 0),
                new CloudFieldEntity(2, "style_name", "款式名称", 110, "明细", "", true, false, 0),
                new CloudFieldEntity(3, "color_name", "颜色", 80, "明细", "", true, false, 0),
                new CloudFieldEntity(4, "sizeid", "尺码", 60, "明细", "", true, false, 0),
                new CloudFieldEntity(5, "sku_code", "条码", 120, "明细", "", true, false, 0),
                new CloudFieldEntity(6, "nums", "数量", 60, "明细", "SUM", true, false, 0),
                new CloudFieldEntity(7, "x_price", "现价", 60, "明细", "", true, false, 0),
                new CloudFieldEntity(8, "s_price", "结算价", 60, "明细", "", true, false, 0)
            };
        }
    }
}
