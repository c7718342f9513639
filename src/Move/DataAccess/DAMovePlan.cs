/*
 * Reads and writes move notices held in u_moveplan headers, u_moveplanstyle style lines and
 * u_moveplansub size lines, where style_code is the style line id. Both list queries build their
 * filter with Where, which returns SQL text and fills the argument dictionary. query only stores
 * the current page's ids in a temp table for the caller to join. The pricing methods apply depot
 * order discounts to the style and size lines with matching SQL. The batch helpers create tables,
 * filter notices that may be queued for posting, and delete notices one at a time after a state
 * check.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Cloud.DataService.BusinessLogic;
using Cloud.Public;
using Cloud.Public.BusinessLogic.domain;
using Cloud.Public.BusinessLogic.form;
using Cloud.Public.BusinessLogic.RabbitMQ;

namespace BRARINO.Move.DataAccess
{
    /// <summary>
    /// 调拨通知单数据访问（u_moveplan, u_moveplanstyle, u_moveplansub）
    /// </summary>
    public class DAMovePlan
    {
        /// <summary>
        /// Left joins keep size lines whose clothing, style, color or size rows are missing; those
        /// columns are then null.
        /// </summary>
        private const string LineSql = @"select s.*, st.styleid, st.style_name, co.colorid, co.color_name, z.sizeid, c.sku_code
from u_moveplansub s
left join b_clothing c on c.id = s.clothing_id
left join b_style st on st.id = c.style_id
left join b_color co on co.id = c.color_id
left join b_size z on z.id = c.size_id";

        public DataTable querystyle(DbBase db, string id)
        {
            return db.Query(@"select s.*, st.styleid, st.style_name
from u_moveplanstyle s left join b_style st on st.id = s.style_id
where s.code = @id order by st.styleid, s.id", new { id });
        }

        public DataTable querysub(DbBase db, string id)
        {
            // id is a style line id; s.id breaks ties between rows of the same color and size.
            return db.Query(LineSql + " where s.style_code = @id order by co.colorid, z.size_order, s.id", new { id });
        }

        /// <summary>
        /// 列表条件：filter_d_type（必有），可选 filter_code（单据编号包含）、filter_setdepot_id、filter_depot_id、filter_sure。
        /// </summary>
        private static string Where(CloudParamEntity p, Dictionary<string, object> args)
        {
            // Column names in this SQL come only from fixed strings; every user value goes in as a
            // bound parameter.
            string where = "a.d_type = @d_type::int";
            // A missing filter_d_type gives "0", which the SQL casts to int.
            args["d_type"] = p.Find("filter_d_type")?.Value ?? "0";
            string code = p.Find("filter_code")?.Value;
            if (!string.IsNullOrEmpty(code))
            {
                where += " and a.code like '%' || @code || '%'";
                // The code filter is a substring match, for example "MP01" matches "XMP0123".
                args["code"] = code;
            }
            // For example, filter_sure = "1" appends " and a.sure = @sure" with args["sure"] =
            // "1".
            foreach (string col in new[] { "setdepot_id", "depot_id", "sure" })
            {
                string value = p.Find("filter_" + col)?.Value;
                if (!string.IsNullOrEmpty(value))
                {
                    where += string.Format(" and a.{0} = @{0}", col);
                    args[col] = value;
                }
            }
            return where;
        }

        /// <summary>
        /// 本页通知单的 id、crdate、code 放入同一连接上的临时表 MainTempTable（调用方联查后删除）。
        /// </summary>
        public DbPageTable query(DbBase db, DbPageTable dpt, CloudParamEntity p, int moveFormType, int msellFormType)
        {
            var args = new Dictionary<string, object>();
            string where = Where(p, args);
            // The count runs before the paging arguments are added, with the same where and args
            // as the page query.
            dpt.RecordCount = Convert.ToInt32(db.ExecuteScalar("select count(*) from u_moveplan a where " + where, args));
            dpt.MainTempTable = "tmp_moveplan_" + Guid.NewGuid().ToString("N");
            args["page_size"] = dpt.PageSize;
            // PageIndex below 1 is treated as 1; for example, PageIndex 3 with PageSize 20 gives
            // offset 40.
            args["page_offset"] = (Math.Max(dpt.PageIndex, 1) - 1) * dpt.PageSize;
            // A temp table is visible only on this connection, so the caller must join it on the
            // same DbBase.
            db.Execute(string.Format(@"create temp table {0} as
select a.id, a.cr_date as crdate, a.code from u_moveplan a where {1}
order by a.cr_date desc, a.code limit @page_size offset @page_offset", dpt.MainTempTable, where), args);
            return dpt;
        }

        public DbPageTable query2(DbBase db, DbPageTable dpt, CloudParamEntity p, int moveFormType, int msellFormType)
        {
            var args = new Dictionary<string, object>();
            string where = Where(p, args);
            // This returns full header rows with depot names, paged by QueryPage, using the same
            // filter as query.
            return db.QueryPage(dpt, @"select a.*, b.s_name as setdepot_name, c.s_name as depot_name
from u_moveplan a left join b_depot b on b.id = a.setdepot_id left join b_depot c on c.id = a.depot_id
where " + where, "a.cr_date desc, a.code", args);
        }

        /// <summary>
        /// 未给的值（null）取列的默认值。
        /// </summary>
        public void add(DbBase db, object data)
        {
            db.Insert("u_moveplan", DbBase.ToArgs(data).Where(kv => kv.Value != null).ToDictionary(kv => kv.Key, kv => kv.Value));
        }

        public void edit(DbBase db, object data, string id)
        {
            // data goes to the update unchanged, so null values are passed on rather than dropped.
            db.Update("u_moveplan", data, new { id });
        }

        public void updatesummany(DbBase db, string code)
        {
            new BLRefreshSummary().RefreshMoveplan(db, code);
        }

        /// <summary>
        /// 明细 id 所属通知单的临时信誉额度申请：先取未审核的，其次到期最晚的。
        /// </summary>
        public DbObject getQuotaSp(DbBase db, string id)
        {
            // The quota request is reached through the style line's code, which equals the
            // request's cz_id; limit 1 keeps a single row.
            return db.QueryObject(@"select q.* from u_quotasp q join u_moveplanstyle s on s.code = q.cz_id
where s.id = @id order by q.chk_sure, q.end_date desc limit 1", new { id });
        }

        public void delsub(DbBase db, string id)
        {
            // Size lines go first, then the style line itself.
            db.Execute("delete from u_moveplansub where style_code=@id; delete from u_moveplanstyle where id=@id;", new { id });
        }

        /// <summary>
        /// 款式明细的价格与备注；其尺码明细同步价格。
        /// </summary>
        public void editsub(DbBase db, object data, string id)
        {
            db.Update("u_moveplanstyle", data, new { id });
            var prices = DbBase.ToArgs(data);
            // comment is removed so the size rows receive only the price columns.
            prices.Remove("comment");
            db.Update("u_moveplansub", prices, new { style_code = id });
        }

        public DbArray getGetstyle(DbBase db, object p)
        {
            // p must supply the _id parameter, the notice id. A null receiving list price falls
            // back to the list price.
            return db.QueryArray(@"select s.id, s.style_id, st.styleid, st.style_name, s.nums, s.x_price, s.discount, s.s_price,
    coalesce(s.get_x_price, s.x_price) as get_x_price, s.get_discount, s.get_s_price
from u_moveplanstyle s left join b_style st on st.id = s.style_id
where s.code = @_id order by st.styleid, s.id", p);
        }

        public void updateGetPrice(DbBase db, object data, string lineId, string id)
        {
            var args = DbBase.ToArgs(data);
            args["line_id"] = lineId;
            args["id"] = id;
            // Both updates also require code = id, so a line id from another notice changes
            // nothing; data must carry get_s_price and get_discount.
            db.Execute(@"update u_moveplanstyle set get_s_price=@get_s_price, get_discount=@get_discount where id=@line_id and code=@id;
update u_moveplansub set get_s_price=@get_s_price, get_discount=@get_discount where style_code=@line_id and code=@id;", args);
        }

        /// <summary>
        /// 逐张删除；已审核、已登帐或已关闭的通知单不允许删除。
        /// </summary>
        public void batchdel(DbBase db, string ids, int formType)
        {
            DSMovePlan ds = new DSMovePlan(null);
            foreach (string id in ids.Split(new[] { "','" }, StringSplitOptions.None))
            {
                // Each id is checked and deleted before the next id is checked, so ids earlier in
                // the list are already deleted when a later check runs.
                new BLFormCheckPublic(null).CheckBillStates(db, id);
                ds.Del(db, id);
            }
        }

        public DbArray getDataSub(DbBase db, string id)
        {
            return db.QueryArray("select * from u_moveplansub where code=@id order by style_code, id", new { id });
        }

        public DbObject getItem(DbBase db, string id)
        {
            return db.QueryObject("select * from u_moveplan where id=@id", new { id });
        }

        /// <summary>
        /// 发货仓库的订货折扣：明细折扣与结算价（现价 × 折扣）。没有设置时不变。
        /// </summary>
        public void RefreshSetdepotDHdis(DbBase db, string id, string setdepotId)
        {
            // For example, x_price 200 with discount 0.85 gives s_price 170.00; rows change only
            // when the depot has a b_depot_dhdis row.
            db.Execute(@"update u_moveplanstyle s set discount = d.discount, s_price = round(s.x_price * d.discount, 2)
from b_depot_dhdis d where d.depot_id = @depot_id and s.code = @id;
update u_moveplansub s set discount = d.discount, s_price = round(s.x_price * d.discount, 2)
from b_depot_dhdis d where d.depot_id = @depot_id and s.code = @id;", new { id, depot_id = setdepotId });
        }

        /// <summary>
        /// 收货店铺的订货折扣：收货方折扣与收货方结算价（收货方现价 × 折扣）。没有设置时不变。
        /// </summary>
        public void RefreshdepotDHdis(DbBase db, string id, string depotId)
        {
            // In UPDATE, every expression reads the old row, so get_s_price repeats the coalesce
            // instead of using the new get_x_price. For example, a null get_x_price, x_price 150
            // and discount 0.9 give get_x_price 150 and get_s_price 135.00.
            db.Execute(@"update u_moveplanstyle s set get_x_price = coalesce(s.get_x_price, s.x_price), get_discount = d.discount,
    get_s_price = round(coalesce(s.get_x_price, s.x_price) * d.discount, 2)
from b_depot_dhdis d where d.depot_id = @depot_id and s.code = @id;
update u_moveplansub s set get_x_price = coalesce(s.get_x_price, s.x_price), get_discount = d.discount,
    get_s_price = round(coalesce(s.get_x_price, s.x_price) * d.discount, 2)
from b_depot_dhdis d where d.depot_id = @depot_id and s.code = @id;", new { id, depot_id = depotId });
        }

        /// <summary>
        /// tmpTable（列 id）中未登帐、未关闭的通知单可排队登帐，返回 bill_id、comment；
        /// 其余的记入批量日志。读完后删除 tmpTable。
        /// </summary>
        public DbArray InsertAndQueryOKItems(DbBase db, string tmpTable, string typename, string module, string userId, string userName)
        {
            // distinct removes duplicate ids, and the left join keeps ids without a notice, giving
            // a null plan_id. The drop runs in the same batch after the select.
            DbArray rows = db.QueryArray(string.Format(@"select t.id as bill_id, a.id as plan_id, a.sure, a.ov_sure
from (select distinct id from {0}) t left join u_moveplan a on a.id = t.id;
drop table {0};", tmpTable));
            var ok = new DbArray();
            foreach (DbObject row in rows)
            {
                // A notice may be queued only if it exists, sure is 0 and ov_sure is 0.
                if (row.GetString("plan_id") != null && row.GetInt32("sure") == 0 && row.GetInt32("ov_sure") == 0)
                {
                    ok.Add(new DbObject { { "bill_id", row.GetString("bill_id") }, { "comment", module } });
                }
                else
                {
                    // Each rejected id gets its own log entry with a new GUID, status -1 and the
                    // bill id as updateid.
                    ProducterHelper.BatchBillOpeLogger(typename, Guid.NewGuid().ToString("N"), userId,
                        string.Format("未排队：单据不存在、已登帐或已关闭[{0}] ", userName), -1, "", "", "", new { updateid = row.GetString("bill_id") });
                }
            }
            return ok;
        }

        /// <summary>
        /// columns 为 "[列] VARCHAR(333)," 形式；建一张普通表（SqlBulkCopy 写入，另一连接读取），返回表名。
        /// </summary>
        public string CreateTMP(DbFactory db, string columns)
        {
            // Bracketed names become double-quoted identifiers: "]]" becomes "]" and a quote is
            // doubled. For example, [a"b] VARCHAR(333), becomes "a""b" VARCHAR(333), and the
            // trailing comma is trimmed.
            string cols = Regex.Replace(columns.Trim().TrimEnd(','), @"\[((?:[^\]]|\]\])*)\]",
                m => "\"" + m.Groups[1].Value.Replace("]]", "]").Replace("\"", "\"\"") + "\"");
            string name = "tmp_batch_" + Guid.NewGuid().ToString("N");
            // This is an ordinary table rather than a temp table, so another connection can read
            // what was bulk-copied into it.
            db.Execute(string.Format("create table {0} ({1})", name, cols));
            return name;
        }

        /// <summary>
        /// 二维明细报表的数据（JSON 行）：报表定义中 tb. 的各列，以及 b_styleattr 所列的款式属性列。
        /// </summary>
        public string insertCrossSubdata(DbBase db, string id)
        {
            // Only field names matching the lowercase identifier pattern are appended. For
            // example, material and Bad-Name give ", st.material"; with no matches, nothing is
            // appended.
            string attrs = string.Concat(db.QueryArray("select field from b_styleattr order by id")
                .Select(r => r.GetString("field")).Where(f => Regex.IsMatch(f, "^[a-z_][a-z0-9_]*$"))
                .Select(f => ", st." + f));
            // The per-line amounts are nums × price; for example, nums 4 with s_price 50 gives
            // spsums 200.
            return db.Query(string.Format(@"select st.styleid, st.style_name, st.style_help, co.colorid, co.color_name, z.sizeid, z.size_order,
    s.nums, s.x_price, s.s_price, s.discount, s.nums * s.x_price as xpsums, s.nums * s.s_price as spsums,
    s.j_cost, s.nums * s.j_cost as jhsums, ps.comment as bill_style_comment{0}
from u_moveplansub s
join u_moveplanstyle ps on ps.id = s.style_code
left join b_clothing c on c.id = s.clothing_id
left join b_style st on st.id = c.style_id
left join b_color co on co.id = c.color_id
left join b_size z on z.id = c.size_id
where s.code = @id
order by st.styleid, co.colorid, z.size_order", attrs), new { id }).AsJson();
        }
    }
}
