/*
 * Supplies the column lists for three query screens: move notices, store move bills and
 * cross-region move delivery bills. Each method builds a new List of CloudFieldEntity every time
 * it is called, so a caller can remove entries such as 190001 without changing later results.
 * Across the three lists, the same numeric id is bound to a different column name for the same
 * role. For example, 100002 is date, setdate or rq, and 100007 is znums, sum_nums or sh_nums. Ids
 * 100012 to 100015 are not used in any list.
 */
using System.Collections.Generic;
using Cloud.Public;

namespace BRARINO.Move.DataAccess
{
    /// <summary>
    /// 调拨查询界面字段列表
    /// </summary>
    public class DAFieldsMove
    {
        /// <summary>
        /// 调拨通知单查询界面字段
        /// </summary>
        public List<CloudFieldEntity> GetMovePlanqFields()
        {
            // Entries keep the order they are listed in, not numeric id order; for example, 101900
            // (PDA status) sits before 100030.
            List<CloudFieldEntity> lstQFields = new List<CloudFieldEntity>();
            // Only the code column uses the "单据" group, and only the three quantity columns carry
            // "SUM". The column names setdepot_name and depot_name match the aliases selected by
            // DAMovePlan.query2.
            lstQFields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(  100001,  "code",          "单据编号",   165,    "单据",     "",         true,   false,  0),
                        new CloudFieldEntity(  100002,  "date",          "单据日期",    80,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  100003,  "setdepotid",    "发货地",      77,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  100004,  "setdepot_name", "发货地名称",  99,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  100005,  "depotid",       "收货地",      77,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  100006,  "depot_name",    "收货地名称",  99,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  100007,  "znums",         "通知数量",    77,    "明细",     "SUM",      true,   false,  0),
                        new CloudFieldEntity(  100008,  "dfnums",        "已发数量",    77,    "明细",     "SUM",      true,   false,  0),
                        new CloudFieldEntity(  100009,  "dfcynums",      "未发数量",    77,    "明细",     "SUM",      true,   false,  0),
                        new CloudFieldEntity(  100010,  "cr_name",       "制单人",      80,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  100011,  "cr_date",       "制单时间",   140,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  100016,  "cz_code",       "参照单号",   165,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  100017,  "bill",          "自编单号",   165,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  100018,  "comment",       "单据备注",   277,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  101900,  "wms_name",      "PDA状态",     75,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  100030,  "get_name",      "收货人",      80,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  100031,  "get_phone",     "收货电话",   100,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  100032,  "get_address",   "收货地址",   200,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  100033,  "exp_name",      "物流公司",   100,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  100034,  "exp_number",    "物流单号",   170,    "明细",     "",         true,   false,  0)
            });
            // The receiver and logistics columns 100030 to 100034 exist only in this notice list,
            // not in the two bill lists below.
            return lstQFields;
        }

        /// <summary>
        /// 仓店调拨单查询界面字段（190001 款式克重由菜单和 P1022005 决定是否保留）
        /// </summary>
        public List<CloudFieldEntity> GetMoveqFields()
        {
            // The names setdepotid, setdepot_name, depotid, depot_name and st_weight are the
            // aliases produced by DAMove's list query.
            List<CloudFieldEntity> lstQFields = new List<CloudFieldEntity>();
            // Quantity, the two amount columns and st_weight carry "SUM"; st_weight in the query
            // is the total of quantity × style weight per bill.
            lstQFields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(  100001,  "code",          "单据编号",   165,    "单据",     "",         true,   false,  0),
                        new CloudFieldEntity(  100002,  "setdate",       "单据日期",    80,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  100003,  "setdepotid",    "发货地",      77,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  100004,  "setdepot_name", "发货地名称",  99,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  100005,  "depotid",       "收货地",      77,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  100006,  "depot_name",    "收货地名称",  99,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  100007,  "sum_nums",      "调拨数量",    77,    "明细",     "SUM",      true,   false,  0),
                        new CloudFieldEntity(  100008,  "sum_xmoney",    "现价金额",    77,    "明细",     "SUM",      true,   false,  0),
                        new CloudFieldEntity(  100009,  "sum_jmoney",    "结算金额",    77,    "明细",     "SUM",      true,   false,  0),
                        new CloudFieldEntity(  190001,  "st_weight",     "款式克重",    77,    "明细",     "SUM",      true,   false,  0),
                        new CloudFieldEntity(  100010,  "creator",       "制单人",      80,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  100011,  "createtime",    "制单时间",   140,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  100016,  "cz_code",       "参照单号",   165,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  100017,  "bill",          "自编单号",   165,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  100018,  "comment",       "单据备注",   277,    "明细",     "",         true,   false,  0)
            });
            // The caller receives a fresh list each time, so removing 190001 here affects only the
            // current request.
            return lstQFields;
        }

        /// <summary>
        /// 跨区调拨发货单查询界面字段（190001 款式克重由菜单决定是否保留）
        /// </summary>
        public List<CloudFieldEntity> GetMoveSellqFields()
        {
            // The names match the aliases and columns of DAMoveSell's page query, including
            // st_weight and the time column used there for ordering.
            List<CloudFieldEntity> lstQFields = new List<CloudFieldEntity>();
            // The amounts are msum and mmum here, where the store move list uses sum_xmoney and
            // sum_jmoney under the same ids 100008 and 100009.
            lstQFields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(  100001,  "code",          "单据编号",   165,    "单据",     "",         true,   false,  0),
                        new CloudFieldEntity(  100002,  "rq",            "单据日期",    80,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  100003,  "setdepotid",    "发货地",      77,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  100004,  "setdepot_name", "发货地名称",  99,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  100005,  "depotid",       "收货地",      77,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  100006,  "depot_name",    "收货地名称",  99,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  100007,  "sh_nums",       "发货数量",    77,    "明细",     "SUM",      true,   false,  0),
                        new CloudFieldEntity(  100008,  "msum",          "现价金额",    77,    "明细",     "SUM",      true,   false,  0),
                        new CloudFieldEntity(  100009,  "mmum",          "结算金额",    77,    "明细",     "SUM",      true,   false,  0),
                        new CloudFieldEntity(  190001,  "st_weight",     "款式克重",    77,    "明细",     "SUM",      true,   false,  0),
                        new CloudFieldEntity(  100010,  "createname",    "制单人",      80,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  100011,  "time",          "制单时间",   140,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  100016,  "cz_code",       "参照单号",   165,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  100017,  "bill",          "自编单号",   165,    "明细",     "",         true,   false,  0),
                        new CloudFieldEntity(  100018,  "comment",       "单据备注",   277,    "明细",     "",         true,   false,  0)
            });
            // 190001 has the same id, name and group here as in the store move list, so both
            // screens can treat the weight column alike.
            return lstQFields;
        }
    }
}
