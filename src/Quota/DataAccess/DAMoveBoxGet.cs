/*
 * Receiving by box against posted transfer bills (u_move) and merged shipment bills (u_movejh),
 * and building a receiving-difference bill from what was received. Each box (u_tmbox) points at
 * its bill through cz_id, and its lines in u_tmboxsub hold the packed nums and the received
 * get_nums. updateSub, addSubClothing, updateGetSub2, updateGetSub3 and BoxSubClear rerun
 * RefreshBox after changing lines, so the box totals follow. For differences, Cy fills a session
 * temp table with per-SKU packed-minus-received counts. existsCy, insertOutsetStyle and
 * insertOutsetSub then read that table by name, so they must use the same db session;
 * insertOutsetBox, getcyboxList and insertBoxsub work from the box lines directly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Cloud.Public;

namespace BRARINO.Quota.DataAccess
{
    /// <summary>
    /// 按箱收货与收货差异单数据访问。收货的单据是已登帐的调拨单（u_move，箱 d_type 0）
    /// 和合并发货单（u_movejh，箱 d_type 10）；箱 u_tmbox.cz_id 为单据 id。
    /// </summary>
    public class DAMoveBoxGet
    {
        /// <summary>
        /// 刷新箱（条件 {0}）的装箱数量和收货数量合计。
        /// </summary>
        private const string RefreshBox = @"update u_tmbox b set znums = t.n, get_nums = t.g
from (select box_id, sum(nums) n, sum(get_nums) g from u_tmboxsub group by box_id) t where t.box_id = b.id and {0};";
        private static readonly string RefreshOne = string.Format(RefreshBox, "b.id = @box_id");

        /// <summary>
        /// Both halves of the union must keep the same column order. u_movejh has no salestype,
        /// cz_code or wms_states, so nulls fill those places, and form_type is 0 for transfer bills
        /// and 10 for merged shipment bills.
        /// </summary>
        private const string Bills = @"select a.id, 0 as form_type, a.code, a.setdate, a.setdepot_id, a.depot_id, a.sum_nums, a.sum_xmoney,
 a.salestype, a.creator, a.createtime, a.sure_operator, a.sure_date, a.getsure_operator, a.getsure_date, a.cz_code, a.bill,
 a.comment, a.wms_states, a.sure, a.getchk_sure, a.get_sure from u_move a
union all select id, 10, code, setdate, setdepot_id, depot_id, sum_nums, sum_xmoney, null, creator, createtime, sure_operator,
 sure_date, getsure_operator, getsure_date, null, bill, comment, null, sure, getchk_sure, get_sure from u_movejh";

        /// <summary>
        /// 待收货单据：已登帐的调拨单和合并发货单；filter_get_sure 为 0/1 时只列未收货/已收货的。
        /// </summary>
        public DbPageTable PageQuery(DbBase db, DbPageTable dt, CloudParamEntity p)
        {
            // An absent or empty filter is bound as null, and the null test on the cast then
            // disables the filter; "0" or "1" keeps only unreceived or received bills.
            string getSure = p.Find("filter_get_sure")?.Value;
            // z_box_nums and fcfs_nums count only boxes with del = 0, and fcfs_nums is null when
            // the bill has no live box lines. The lateral join adds at most one logistics row per
            // bill, so a bill with several shipments still gives one result row.
            return db.QueryPage(dt, @"select a.id, a.form_type, a.code, a.setdate as set_date, sd.depotid as setdepotid,
 sd.s_name as setdepot_name, d.depotid, d.s_name as depot_name, a.sum_nums as znums,
 (select count(*) from u_tmbox b where b.cz_id = a.id and b.del = 0) as z_box_nums,
 (select sum(s.nums) from u_tmboxsub s join u_tmbox b on b.id = s.box_id where b.cz_id = a.id and b.del = 0) as fcfs_nums,
 a.sum_xmoney as xpsums, a.salestype, a.creator as cr_name, a.createtime as cr_date, a.sure_operator as sure_name,
 a.sure_date, a.getsure_operator as getsure_name, a.getsure_date, a.cz_code, a.bill, a.comment, w.wms_name,
 l.exp_name, l.exp_number, a.getchk_sure, a.get_sure
from (" + Bills + @") a left join b_depot sd on sd.id = a.setdepot_id left join b_depot d on d.id = a.depot_id
left join view_wms_states w on w.wms_states = a.wms_states
left join lateral (select exp_name, exp_number from u_logistics where code = a.id limit 1) l on true
where a.sure = 1 and (@get_sure::int is null or a.get_sure = @get_sure::int)", "a.sure_date desc nulls last, a.code",
                new { get_sure = string.IsNullOrEmpty(getSure) ? null : getSure });
        }

        /// <summary>
        /// formType 为箱的 d_type：10 合并发货单，其余调拨单。
        /// </summary>
        public DbObject getItem(DbBase db, string czId, int formType)
        {
            // The table name comes from two fixed literals; every formType except 10 reads u_move.
            return db.QueryObject(string.Format("select * from {0} where id = @id", formType == 10 ? "u_movejh" : "u_move"),
                new { id = czId });
        }

        public void updateSub(DbBase db, object set, object where)
        {
            db.Update("u_tmboxsub", set, where);
            // where is reused as the parameters of the refresh, which finds the box through @id,
            // so where must hold the changed line's id under the name id.
            db.Execute(string.Format(RefreshBox, "b.id = (select box_id from u_tmboxsub where id = @id)"), where);
        }

        public DbObject getBoxSub(DbBase db, string boxId, string clothingId)
        {
            // for update keeps the matched line locked until the caller's transaction ends, so a
            // concurrent change to the same line waits for it.
            return db.QueryObject("select * from u_tmboxsub where box_id = @boxId and clothing_id = @clothingId for update",
                new { boxId, clothingId });
        }

        public void addSubClothing(DbBase db, object a)
        {
            db.Insert("u_tmboxsub", a);
            // The box to refresh is read back from the inserted object through DbBase.ToArgs, so a
            // must carry box_id.
            db.Execute(RefreshOne, new { box_id = DbBase.ToArgs(a)["box_id"] });
        }

        public DbObject getNewClothingItem(DbBase db, object a)
        {
            // Reads back the line just inserted, using the id in the same object. The joins are
            // inner, so a SKU lacking a style, color or size row returns no row.
            return db.QueryObject(@"select s.*, c.sku_code, st.styleid, st.style_name, co.colorid, co.color_name, sz.sizeid
from u_tmboxsub s join b_clothing c on c.id = s.clothing_id join b_style st on st.id = c.style_id
join b_color co on co.id = c.color_id join b_size sz on sz.id = c.size_id where s.id = @id", new { id = DbBase.ToArgs(a)["id"] });
        }

        /// <summary>
        /// 读入当前箱：收货数量 = 装箱数量。
        /// </summary>
        public void updateGetSub2(DbBase db, string boxId, string userName)
        {
            // One batch shares @box_id: copy packed to received, recompute the totals from the
            // updated lines, then record the receiving user on the box. The refresh has to come
            // after the copy, or the totals would show the old counts.
            db.Execute("update u_tmboxsub set get_nums = nums where box_id = @box_id;" + RefreshOne
                + "update u_tmbox set get_user = @userName where id = @box_id;", new { box_id = boxId, userName });
        }

        public DbObject getBoxItem(DbBase db, string id)
        {
            return db.QueryObject("select * from u_tmbox where id = @id", new { id });
        }

        public void editBoxItem(DbBase db, object data, string id)
        {
            db.Update("u_tmbox", data, new { id });
        }

        /// <summary>
        /// 读入单据的所有箱：收货数量 = 装箱数量。
        /// </summary>
        public void updateGetSub3(DbBase db, string code)
        {
            // Only live boxes (del = 0) get their lines filled, but the refresh condition covers
            // every box of the bill, deleted ones included.
            db.Execute("update u_tmboxsub set get_nums = nums where box_id in (select id from u_tmbox where cz_id = @code and del = 0);"
                + string.Format(RefreshBox, "b.cz_id = @code"), new { code });
        }

        public bool existsSellTMBox(DbBase db, string code)
        {
            // The query returns its single row only when a live box exists, so Count > 0 is the
            // existence test.
            return db.QueryObject("select 1 as x from u_tmbox where cz_id = @code and del = 0 limit 1", new { code }).Count > 0;
        }

        public bool existsSellTMBoxNoSure(DbBase db, string code)
        {
            // coalesce counts a box with a null get_sure as not yet received.
            return db.QueryObject("select 1 as x from u_tmbox where cz_id = @code and del = 0 and coalesce(get_sure, 0) = 0 limit 1",
                new { code }).Count > 0;
        }

        public DbObject getSellItem(DbBase db, string id)
        {
            return db.QueryObject("select * from u_move where id = @id", new { id });
        }

        public DbObject getSellJhItem(DbBase db, string id)
        {
            return db.QueryObject("select * from u_movejh where id = @id", new { id });
        }

        /// <summary>
        /// 差异明细临时表：单据各箱按 SKU 的装箱数量 - 收货数量（不为 0 的），价格取单据明细，没有时取款式资料。
        /// </summary>
        public string InsertcyTemptable(DbBase db, string id)
        {
            return Cy(db, id, "m.code = @id");
        }

        /// <summary>
        /// 合并发货单的差异明细：价格取其中各调拨单的明细。
        /// </summary>
        public string InsertcyTemptable2(DbBase db, string id)
        {
            return Cy(db, id, "m.code in (select move_id from u_movejhsub where code = @id)");
        }

        private static string Cy(DbBase db, string id, string bills)
        {
            // A new name on each call keeps temp tables from separate calls in the same session
            // apart. The caller must keep the returned name for the later calls.
            string tmp = "tmp_cy_" + Guid.NewGuid().ToString("N");
            // Example: a SKU packed 5 and 3 in two live boxes and received 5 and 1 gives nums
            // (5-5)+(3-1) = 2. A SKU packed 2 and received 4 gives -2 and is kept; only totals of
            // 0 are dropped by the having clause. Prices come from one matching bill line,
            // otherwise from the style. The fallback discount is s_price / x_price, which is null
            // when x_price is 0.
            db.Execute(string.Format(@"create temp table {0} (style_id varchar(50), clothing_id varchar(50), nums int,
 x_price numeric(18,2), discount numeric(18,4), s_price numeric(18,2), j_cost numeric(18,2));
insert into {0} select c.style_id, t.clothing_id, t.nums, coalesce(m.x_price, st.x_price), coalesce(m.discount, st.s_price / nullif(st.x_price, 0)),
 coalesce(m.s_price, st.s_price), coalesce(m.j_cost, st.j_cost)
from (select s.clothing_id, sum(s.nums - s.get_nums) nums from u_tmboxsub s join u_tmbox b on b.id = s.box_id
 where b.cz_id = @id and b.del = 0 group by s.clothing_id having sum(s.nums - s.get_nums) <> 0) t
join b_clothing c on c.id = t.clothing_id join b_style st on st.id = c.style_id
left join lateral (select x_price, discount, s_price, j_cost from u_movesub m where {1} and m.clothing_id = t.clothing_id
 limit 1) m on true;", tmp, bills), new { id });
            return tmp;
        }

        public bool existsCy(DbBase db, string tmp)
        {
            // True when Cy found at least one SKU whose difference is not zero.
            return db.QueryObject(string.Format("select 1 as x from {0} limit 1", tmp)).Count > 0;
        }

        public void insertOutsetStyle(DbBase db, string tmp, string outsetId)
        {
            // Writes one row per style with the summed difference. When SKUs of the same style
            // carry different prices, max picks one price per column. Ids are uuids with the
            // dashes removed.
            db.Execute(string.Format(@"insert into u_outindentsetstyle(id, code, style_id, nums, x_price, discount, s_price, j_cost)
select replace(gen_random_uuid()::text, '-', ''), @outsetId, style_id, sum(nums), max(x_price), max(discount), max(s_price), max(j_cost)
from {0} group by style_id", tmp), new { outsetId });
        }

        public void insertOutsetSub(DbBase db, string tmp, string outsetId)
        {
            // Each SKU row is tied to its style row through style_code = u_outindentsetstyle.id.
            // insertOutsetStyle must therefore run first for the same outsetId; otherwise the join
            // finds nothing and no SKU rows are written.
            db.Execute(string.Format(@"insert into u_outindentsetsub(id, code, style_code, clothing_id, nums, x_price, discount, s_price, j_cost)
select replace(gen_random_uuid()::text, '-', ''), @outsetId, a.id, t.clothing_id, t.nums, t.x_price, t.discount, t.s_price, t.j_cost
from {0} t join u_outindentsetstyle a on a.code = @outsetId and a.style_id = t.style_id", tmp), new { outsetId });
        }

        /// <summary>
        /// 有差异的来源箱记下生成的差异单。
        /// </summary>
        public void insertOutsetBox(DbBase db, string outsetId, string sellId)
        {
            // Only live boxes with at least one line whose packed and received counts differ are
            // tagged with the difference bill.
            db.Execute(@"update u_tmbox b set cy_id = @outsetId where b.cz_id = @sellId and b.del = 0
 and exists (select 1 from u_tmboxsub s where s.box_id = b.id and s.nums <> s.get_nums)", new { outsetId, sellId });
        }

        /// <summary>
        /// 有差异的箱，cy_znums 为箱的差异数量。
        /// </summary>
        public DbArray getcyboxList(DbBase db, string sellId)
        {
            // cy_znums sums nums - get_nums over the differing lines only. It is negative when
            // more was received than packed, for example packed 2 and received 5 gives -3.
            return db.QueryArray(@"select b.id, b.sellbox, b.depot_id, sum(s.nums - s.get_nums) as cy_znums
from u_tmbox b join u_tmboxsub s on s.box_id = b.id where b.cz_id = @sellId and b.del = 0 and s.nums <> s.get_nums
group by b.id, b.sellbox, b.depot_id order by b.sellbox", new { sellId });
        }

        public void addBox(DbBase db, object box)
        {
            db.Insert("u_tmbox", box);
        }

        public void insertBoxsub(DbBase db, string srcBoxId, string newBoxId)
        {
            // The new box gets each differing line of the source box, with nums set to the
            // remaining difference and get_nums set to 0. No RefreshBox runs here, so the new
            // box's znums and get_nums stay as addBox inserted them.
            db.Execute(@"insert into u_tmboxsub(id, box_id, clothing_id, nums, get_nums)
select replace(gen_random_uuid()::text, '-', ''), @newBoxId, clothing_id, nums - get_nums, 0 from u_tmboxsub
where box_id = @srcBoxId and nums <> get_nums", new { srcBoxId, newBoxId });
        }

        /// <summary>
        /// 清空箱的收货数量，扫描新增的（装箱数量为 0 的）明细删除。
        /// </summary>
        public void BoxSubClear(DbBase db, string id)
        {
            // Lines with nums 0 are deleted rather than zeroed. The remaining lines are reset to
            // get_nums 0, and the refresh then recomputes both totals from the lines that are
            // left.
            db.Execute("delete from u_tmboxsub where box_id = @box_id and nums = 0; update u_tmboxsub set get_nums = 0 where box_id = @box_id;"
                + RefreshOne, new { box_id = id });
        }

        /// <summary>
        /// 调拨单或合并发货单。
        /// </summary>
        public DbObject getItem2(DbBase db, string formId)
        {
            // The Bills union lets one id be looked up in both bill tables at once. form_type is
            // not selected, so the result does not show which table matched.
            return db.QueryObject("select id, code, sure, getchk_sure, get_sure from (" + Bills + ") a where id = @id", new { id = formId });
        }

        public DbObject getOutindentcy(DbBase db, string formId)
        {
            // A difference bill is linked to its source bill through cz_id; if several exist,
            // limit 1 returns only one of them.
            return db.QueryObject("select id, code from u_outindentset where cz_id = @id limit 1", new { id = formId });
        }
    }
}
