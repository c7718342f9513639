/*
 * Reads and writes cross-region move delivery bills held in u_msell headers, u_msellstyle style
 * lines and u_msellsub size lines. The list, style and report queries compute line amounts as
 * quantity × the style line's prices. Delete of a single bill goes through batchdel. Price changes
 * from u_finan_price or from the receiving-side editor are written to style lines only, and the
 * totals are rebuilt by updatesummany.
 */
using System;
using System.Data;
using Cloud.Public;
using Cloud.Public.BusinessLogic.domain;

namespace BRARINO.Move.DataAccess
{
    /// <summary>
    /// 跨区调拨发货单数据访问（u_msell, u_msellstyle, u_msellsub）
    /// 款式明细的价格为准，尺码明细的数量为准；BLRefreshSummary.RefreshMsell 互相同步并刷新表头合计。
    /// </summary>
    public class DAMoveSell
    {
        /// <summary>
        /// Amounts are per style line; for example, nums 5 with x_price 80 gives xpsums 400.
        /// </summary>
        private const string StyleSql = @"select s.*, b.styleid, b.style_name, b.style_help,
    s.nums * s.x_price as xpsums, s.nums * s.s_price as spsums,
    s.nums * s.get_x_price as getxpsums, s.nums * s.get_s_price as getspsums, s.nums * s.j_cost as jhsums
from u_msellstyle s left join b_style b on b.id = s.style_id
where s.code = @code order by b.styleid, s.id";

        /// <summary>
        /// The SQL ends with "where " so each caller appends its own condition. st_weight sums the
        /// style lines' quantity × weight and is 0 when there are no lines.
        /// </summary>
        private const string PageSql = @"select a.*, sd.depotid as setdepotid, sd.s_name as setdepot_name,
    d.depotid, d.s_name as depot_name,
    (select coalesce(sum(s.nums * b.st_weight), 0) from u_msellstyle s join b_style b on b.id = s.style_id
        where s.code = a.id) as st_weight
from u_msell a
left join b_depot sd on sd.id = a.setdepot_id
left join b_depot d on d.id = a.depot_id
where ";

        /// <summary>
        /// id is the bill id, bound as code.
        /// </summary>
        public DataTable querystyle(DbBase db, string id)
        {
            return db.Query(StyleSql, new { code = id });
        }

        public DataTable querysub(DbBase db, string id)
        {
            return db.Query(@"select b.*, c.sku_code, co.colorid, co.color_name, z.sizeid, z.size_order
from u_msellsub b
left join b_clothing c on c.id = b.clothing_id
left join b_color co on co.id = c.color_id
left join b_size z on z.id = c.size_id
where b.style_code = @id order by co.colorid, z.size_order", new { id });
        }

        /// <summary>
        /// 发货单列表，filter_d_type 为单据类型。
        /// </summary>
        public DbPageTable query(DbBase db, DbPageTable dt, CloudParamEntity p)
        {
            string dType = p.Find("filter_d_type")?.Value;
            // A missing or empty filter_d_type gives "0".
            return db.QueryPage(dt, PageSql + "a.d_type = @d_type", "a.time desc, a.code",
                new { d_type = string.IsNullOrEmpty(dType) ? "0" : dType });
        }

        /// <summary>
        /// 复核列表：已登帐的单据。
        /// </summary>
        public DbPageTable query2(DbBase db, DbPageTable dt, CloudParamEntity p)
        {
            // No d_type filter applies here; the newest posting date comes first.
            return db.QueryPage(dt, PageSql + "a.sure = 1", "a.sure_date desc, a.time desc, a.code", null);
        }

        public void add(DbBase db, object data)
        {
            // data goes to the insert unchanged, without the empty-to-null cleaning DAMove uses.
            db.Insert("u_msell", data);
        }

        public void edit(DbBase db, object data, string id)
        {
            db.Update("u_msell", data, new { id });
        }

        /// <summary>
        /// 参照的调拨通知单；不是由通知单生成时为 null。
        /// </summary>
        public DbObject GetMSellPlanInfo(DbBase db, string id)
        {
            DbObject plan = db.QueryObject(@"select a.cz_id from u_msell a join u_moveplan p on p.id = a.cz_id
where a.id = @id", new { id });
            // The inner join returns null when cz_id does not match a notice.
            return plan.IsEmpty() ? null : plan;
        }

        public void del(DbBase db, string id, int formType)
        {
            // A single id passes through batchdel's split as a one-element array.
            batchdel(db, id, formType);
        }

        public void updatesummany(DbBase db, string code)
        {
            new BLRefreshSummary().RefreshMsell(db, code);
        }

        public void delformlist(DbBase db, string id, string code)
        {
            // This removes the size lines of one style line inside bill code and keeps the style
            // row.
            db.Execute("delete from u_msellsub where code = @code and style_code = @id", new { id, code });
        }

        public void delsub(DbBase db, string id)
        {
            // Size lines are deleted before the style line they belong to.
            db.Execute("delete from u_msellsub where style_code = @id; delete from u_msellstyle where id = @id", new { id });
        }

        public void editsub(DbBase db, object data, string id)
        {
            // Only the style row is updated; its size lines are left as they are.
            db.Update("u_msellstyle", data, new { id });
        }

        public DbObject check_status(DbBase db, string code)
        {
            // It returns the three status flags of the bill; the code parameter is matched against
            // the bill id.
            return db.QueryObject("select sure, getchk_sure, get_sure from u_msell where id = @code", new { code });
        }

        /// <summary>
        /// 收货方款式明细（收货价格）。
        /// </summary>
        public DbArray getGetstyle(DbBase db, object p)
        {
            // p must supply the code parameter, the bill id.
            return db.QueryArray(@"select s.id, s.code, s.style_id, b.styleid, b.style_name, s.nums,
    s.get_x_price, s.get_discount, s.get_s_price, s.nums * s.get_s_price as getspsums
from u_msellstyle s left join b_style b on b.id = s.style_id
where s.code = @code order by b.styleid, s.id", p);
        }

        public void updateGetPrice(DbBase db, object data, string lineId, string code)
        {
            // Matching both id and code means a line id from another bill changes nothing.
            db.Update("u_msellstyle", data, new { id = lineId, code });
        }

        /// <summary>
        /// ids 为 a','b 形式的单据 id 列表。
        /// </summary>
        public void batchdel(DbBase db, string ids, int formType)
        {
            // Children are deleted before headers; for example, "a','b" deletes both bills.
            db.Execute(@"delete from u_msellsub where code = any(@ids);
delete from u_msellstyle where code = any(@ids);
delete from u_msell where id = any(@ids);", new { ids = ids.Split(new[] { "','" }, StringSplitOptions.None) });
        }

        /// <summary>
        /// 单据及发货、收货商户的记账上级（parentid, get_parentid）；不存在时为空 DbObject。
        /// </summary>
        public DbObject getItem(DbBase db, string id)
        {
            // A merchant without parentid is its own parent; for example, M1 with a null parentid
            // gives parentid M1.
            return db.QueryObject(@"select a.*, coalesce(sm.parentid, sm.id) as parentid,
    coalesce(gm.parentid, gm.id) as get_parentid
from u_msell a
left join b_merchant sm on sm.id = a.setmerchant_id
left join b_merchant gm on gm.id = a.merchant_id
where a.id = @id", new { id });
        }

        public object getFormSub(DbBase db, string id)
        {
            // It returns the style lines as a DataTable typed as object.
            return querystyle(db, id);
        }

        /// <summary>
        /// 把批号 pid 的改价记录写入单据 code 的款式明细（style_id 为款式明细 id）。
        /// </summary>
        public void update_u_finan_price(DbBase db, string pid, string code)
        {
            // A null column in the price record keeps the line's current value; only lines of bill
            // code whose id matches a record under pid change.
            db.Execute(@"update u_msellstyle s set
    x_price = coalesce(f.x_price, s.x_price), discount = coalesce(f.discount, s.discount),
    s_price = coalesce(f.s_price, s.s_price), get_x_price = coalesce(f.get_x_price, s.get_x_price),
    get_discount = coalesce(f.get_discount, s.get_discount), get_s_price = coalesce(f.get_s_price, s.get_s_price)
from u_finan_price f
where f.pid = @pid and f.style_id = s.id and s.code = @code", new { pid, code });
        }

        /// <summary>
        /// 二维明细报表数据（JSON 行，列为报表字段去掉 tb. 前缀，含款式自定义属性列）。
        /// </summary>
        public string insertCrossSubdata(DbBase db, string id)
        {
            // Quantity comes from the size line and prices from its style line; for example,
            // d.nums 2 with s_price 60 gives spsums 120.
            return JsonHelper.ModelToJson(db.Query(@"select b.styleid, b.style_name, b.style_help, co.colorid, co.color_name,
    z.sizeid, z.size_order, d.nums, s.x_price, s.s_price, s.discount,
    d.nums * s.x_price as xpsums, d.nums * s.s_price as spsums,
    s.get_x_price, s.get_s_price, s.get_discount,
    d.nums * s.get_x_price as getxpsums, d.nums * s.get_s_price as getspsums,
    s.j_cost, d.nums * s.j_cost as jhsums, s.comment as bill_style_comment, b.st_weight,
    b.st_type, b.st_pitch, b.st_xl
from u_msellsub d
join u_msellstyle s on s.id = d.style_code
left join b_clothing c on c.id = d.clothing_id
left join b_style b on b.id = c.style_id
left join b_color co on co.id = c.color_id
left join b_size z on z.id = c.size_id
where d.code = @id
order by b.styleid, co.colorid, z.size_order", new { id }));
        }
    }
}
