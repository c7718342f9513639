/*
 * Reads and writes store move bills held in three levels: the u_move header, u_movestyle style
 * lines keyed by code, and u_movesub size lines keyed by code and by style_code, which is the
 * style line id. The list queries share one SQL text and one paging helper; an optional id list
 * narrows it. Writes pass request values through Clean, which turns empty strings into null. After
 * a header edit, totals are rebuilt by BLRefreshSummary. Deletes always remove size lines, then
 * style lines, then the header.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Cloud.Public;
using Cloud.Public.BusinessLogic.domain;

namespace BRARINO.Move.DataAccess
{
    /// <summary>
    /// 仓店调拨单数据访问（u_move, u_movestyle, u_movesub）
    /// </summary>
    public class DAMove
    {
        private const string ListSql = @"select a.*, sd.depotid as setdepotid, sd.s_name as setdepot_name, d.depotid, d.s_name as depot_name,
 (select sum(s.nums * st.st_weight) from u_movesub s join u_movestyle ms on ms.id = s.style_code
  join b_style st on st.id = ms.style_id where s.code = a.id) as st_weight
from u_move a left join b_depot sd on sd.id = a.setdepot_id left join b_depot d on d.id = a.depot_id
where (@ids::varchar[] is null or a.id = any(@ids::varchar[]))";

        /// <summary>
        /// 空字符串视为 null（请求参数都是字符串）。
        /// </summary>
        private static Dictionary<string, object> Clean(object par)
        {
            // Keys are matched case-insensitively. add then drops the null entries, while edit
            // passes them on as null instead of dropping them.
            return DbBase.ToArgs(par).ToDictionary(kv => kv.Key,
                kv => kv.Value is string s && s == "" ? null : kv.Value, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// id is the bill id; the rows are ordered by style number.
        /// </summary>
        public DataTable querystyle(DbBase db, string id)
        {
            return db.Query(@"select a.*, st.styleid, st.style_name, st.style_help from u_movestyle a
left join b_style st on st.id = a.style_id where a.code = @id order by st.styleid", new { id });
        }

        /// <summary>
        /// 所选单据的明细写入一张实表（请求结束后由客户端查询），返回表名。
        /// </summary>
        public string PatchSeachBillDetail(DbBase db, string ids)
        {
            // A GUID without dashes gives every call its own table name. The table is an ordinary
            // table, not a temp table, so it outlives this connection.
            string table = "tmp_movedetail_" + Guid.NewGuid().ToString("N");
            // ids is a comma-separated list split in SQL. row_number numbers the rows by bill
            // code, style, color and size order, and that number becomes the id column.
            db.Execute(string.Format(@"create table {0} (id int, st_type varchar(50), st_pitch varchar(50), st_xl varchar(50),
 style_code varchar(50), style_name varchar(100), color_code varchar(20), color_name varchar(50), size_code varchar(20),
 sku_code varchar(50), depot_name varchar(100), code varchar(50), nums int);
insert into {0} select row_number() over (order by a.code, st.styleid, co.colorid, sz.size_order),
 st.st_type, st.st_pitch, st.st_xl, st.styleid, st.style_name, co.colorid, co.color_name, sz.sizeid,
 c.sku_code, d.s_name, a.code, s.nums
from u_movesub s join u_move a on a.id = s.code join b_clothing c on c.id = s.clothing_id
join b_style st on st.id = c.style_id join b_color co on co.id = c.color_id join b_size sz on sz.id = c.size_id
left join b_depot d on d.id = a.depot_id where a.id = any(string_to_array(@ids, ','))", table), new { ids });
            return table;
        }

        /// <summary>
        /// id here is a style line id, because rows are matched on style_code; rows are ordered by
        /// color and size order.
        /// </summary>
        public DataTable querysub(DbBase db, string id)
        {
            return db.Query(@"select s.*, c.sku_code, co.colorid, co.color_name, sz.sizeid from u_movesub s
left join b_clothing c on c.id = s.clothing_id left join b_color co on co.id = c.color_id
left join b_size sz on sz.id = c.size_id where s.style_code = @id order by co.colorid, sz.size_order", new { id });
        }

        /// <summary>
        /// 调拨单列表；data 为要查看的单据（[{id}]），为空时不限。
        /// </summary>
        public DbPageTable query(DbBase db, DbPageTable dpt, CloudParamEntity p, DbArray data)
        {
            return Page(db, dpt, p, data, ListSql);
        }

        /// <summary>
        /// 收货界面（菜单 3001018）：只列已登帐的单据。
        /// </summary>
        public DbPageTable query2(DbBase db, DbPageTable dpt, CloudParamEntity p, DbArray data)
        {
            // The appended "and" works because ListSql ends inside its where clause with the id
            // filter in parentheses.
            return Page(db, dpt, p, data, ListSql + " and a.sure = 1");
        }

        private static DbPageTable Page(DbBase db, DbPageTable dpt, CloudParamEntity p, DbArray data, string sql)
        {
            // When data is empty, ids becomes null and the SQL filter is disabled. Ordering puts
            // bills without createtime last and breaks ties by code.
            return db.QueryPage(dpt, sql, "a.createtime desc nulls last, a.code", new
            {
                ids = data.Count == 0 ? null : data.Select(o => o.GetString("id")).ToArray()
            });
        }

        public void add(DbBase db, object par)
        {
            // Entries that are null after cleaning, including former empty strings, are left out
            // of the insert.
            db.Insert("u_move", Clean(par).Where(kv => kv.Value != null).ToDictionary(kv => kv.Key, kv => kv.Value));
        }

        public void edit(DbBase db, object par, string id)
        {
            db.Update("u_move", Clean(par), new { id });
            // Totals are rebuilt right after the header update, so header values from par are kept
            // only where the refresh leaves them alone.
            updatesummany(db, id);
        }

        /// <summary>
        /// 参照的调拨通知单；不是由通知单生成时返回 null。
        /// </summary>
        public DbObject GetMovePlanInfo(DbBase db, string id)
        {
            DbObject o = db.QueryObject(@"select a.cz_id, a.cz_code from u_move a
join u_moveplan p on p.id = a.cz_id where a.id = @id", new { id });
            // The inner join makes a cz_id that does not match a notice return null as well.
            return o.IsEmpty() ? null : o;
        }

        public void del(DbBase db, string id, int formType)
        {
            // Children are deleted before the header, so no size or style line is left pointing at
            // a removed bill.
            db.Execute(@"delete from u_movesub where code = @id; delete from u_movestyle where code = @id;
delete from u_move where id = @id;", new { id });
        }

        /// <summary>
        /// 由尺码明细汇总款式明细数量和单据合计（现价金额、结算金额、折扣、返款）。
        /// </summary>
        public void updatesummany(DbBase db, string code)
        {
            new BLRefreshSummary().RefreshMove(db, code);
        }

        public void delformlist(DbBase db, string id, string code)
        {
            // This removes the size lines of one style line inside bill code and leaves the style
            // row; delsub removes the style row itself.
            db.Execute("delete from u_movesub where code = @code and style_code = @id", new { id, code });
        }

        public void delsub(DbBase db, string id)
        {
            db.Execute("delete from u_movestyle where id = @id", new { id });
        }

        /// <summary>
        /// 款式明细的价格和备注，尺码明细同改。
        /// </summary>
        public void editsub(DbBase db, object par, string id)
        {
            // The same cleaned values go to the style row and to every size row whose style_code
            // is that id.
            db.Update("u_movestyle", Clean(par), new { id });
            db.Update("u_movesub", Clean(par), new { style_code = id });
        }

        public DbObject check_status(DbBase db, string id)
        {
            // It returns the three status flags of the bill.
            return db.QueryObject("select sure, getchk_sure, get_sure from u_move where id = @id", new { id });
        }

        /// <summary>
        /// ids 为 a','b 形式的单据 id 列表。
        /// </summary>
        public void batchdel(DbBase db, string ids, int formType)
        {
            // For example, "a','b" splits into ["a","b"]; a single id without the separator gives
            // a one-element array.
            db.Execute(@"delete from u_movesub where code = any(@ids); delete from u_movestyle where code = any(@ids);
delete from u_move where id = any(@ids);", new { ids = ids.Split(new[] { "','" }, StringSplitOptions.None) });
        }

        /// <summary>
        /// 二维明细报表数据（JSON 行），列名即报表字段去掉 tb. 前缀。
        /// </summary>
        public string insertCrossSubdata(DbBase db, string billid)
        {
            // The amounts are computed per size line; for example, nums 3 with x_price 100 gives
            // xpsums 300. seatid is always a null varchar.
            return JsonHelper.ModelToJson(db.Query(@"select st.styleid, st.style_name, st.style_help, co.colorid, co.color_name,
 sz.sizeid, sz.size_order, s.nums, s.x_price, s.s_price, s.discount, s.nums * s.x_price as xpsums,
 s.nums * s.s_price as spsums, null::varchar as seatid, s.j_cost, s.nums * s.j_cost as jhsums,
 ms.comment as bill_style_comment, st.st_weight, st.st_type, st.st_pitch, st.st_xl
from u_movesub s join u_movestyle ms on ms.id = s.style_code join b_clothing c on c.id = s.clothing_id
join b_style st on st.id = c.style_id join b_color co on co.id = c.color_id join b_size sz on sz.id = c.size_id
where s.code = @billid order by st.styleid, co.colorid, sz.size_order", new { billid }));
        }
    }
}
