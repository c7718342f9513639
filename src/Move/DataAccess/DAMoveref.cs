/*
 * Data access for turning transfer notices (u_moveplan) into store transfer bills (u_move). Its
 * two static helpers are shared with DAMoveSellref. QueryPlans pages posted, not fully shipped
 * notices of one d_type, with the shipped count taken from u_form_refsub. GetLines reads the
 * detail lines of a given sub-table, joined to SKU, style, color and size. The instance methods
 * fix d_type 0 and the u_move tables, check whether a bill already exists for a notice, and read
 * or append logistics rows keyed by the notice id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Cloud.Public;

namespace BRARINO.Move.DataAccess
{
    /// <summary>
    /// 参照调拨通知单生成仓店调拨单的数据访问
    /// </summary>
    public class DAMoveref
    {
        /// <summary>
        /// 可参照的通知单：d_type 的已登帐、未全部发出的通知单，可按 filter_code（单据编号包含）过滤。
        /// 列见 DAFieldsRefbill.GetMoveFromMovePlan。
        /// </summary>
        public static DbPageTable QueryPlans(DbBase db, DbPageTable page, CloudParamEntity p, int dType)
        {
            // dfnums adds the transfer and cross-region shipped counts, and coalesce makes a
            // notice with no u_form_refsub row show 0. A missing filter_code becomes an empty
            // string, so the pattern becomes '%%' and matches every non-null code.
            return db.QueryPage(page, @"select a.id, a.code, a.bill, a.set_date, a.setdepot_id, b.s_name as setdepot_name,
    a.depot_id, c.s_name as depot_name, a.znums, coalesce(r.mvfc_nums, 0) + coalesce(r.kqfc_nums, 0) as dfnums, a.comment, a.cr_date
from u_moveplan a
left join b_depot b on b.id = a.setdepot_id
left join b_depot c on c.id = a.depot_id
left join u_form_refsub r on r.code = a.id
where a.d_type = @d_type and a.sure = 1 and a.ov_sure = 0 and a.code like '%' || @code || '%'",
                "a.cr_date desc, a.code", new { d_type = dType, code = p.Find("filter_code")?.Value ?? "" });
        }

        /// <summary>
        /// 单据 u_move 或 u_msell 的明细行。列见 DAMemTableFields.GetRefMoveFromMovePlanFields。
        /// </summary>
        public static DataTable GetLines(DbBase db, string subTable, string id)
        {
            // subTable is formatted into the SQL as a table name, so it must name a detail table
            // with code, clothing_id, nums, x_price and s_price columns. Rows are ordered by style
            // number, then color number, then size order.
            return db.Query(string.Format(@"select s.id, s.style_code, s.clothing_id, st.styleid, st.style_name, co.color_name, z.sizeid,
    c.sku_code, s.nums, s.x_price, s.s_price
from {0} s
left join b_clothing c on c.id = s.clothing_id
left join b_style st on st.id = c.style_id
left join b_color co on co.id = c.color_id
left join b_size z on z.id = c.size_id
where s.code = @id order by st.styleid, co.colorid, z.size_order", subTable), new { id });
        }

        public DbPageTable QueryMovePlan(DbBase db, DbPageTable page, CloudParamEntity p)
        {
            return QueryPlans(db, page, p, 0);
        }

        public DbObject GetMovePlan(DbBase db, string id)
        {
            return db.QueryObject("select * from u_moveplan where id=@id and d_type=0", new { id });
        }

        public bool existMove(DbBase db, string planId)
        {
            return db.ExecuteScalar("select 1 from u_move where cz_id=@id", new { id = planId }) != null;
        }

        public DbObject GetLogistics(DbBase db, string planId)
        {
            // Several logistics rows can share the notice id as code; only the one with the latest
            // dtime is returned.
            return db.QueryObject("select * from u_logistics where code=@id order by dtime desc limit 1", new { id = planId });
        }

        public void AddLogisticeItem(DbBase db, object item)
        {
            db.Insert("u_logistics", item);
        }

        public DataTable GetMoveItem(DbBase db, string moveId)
        {
            return GetLines(db, "u_movesub", moveId);
        }
    }
}
