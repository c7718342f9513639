// Stand-in for the platform: header totals of store transfer bills (u_move) and outgoing difference bills (u_outindentset).
using System;
using Cloud.Public;

namespace Cloud.Public.BusinessLogic.domain
{
    public partial class BLRefreshSummary
    {
        /// <summary>
        /// 调拨单款式明细数量取尺码明细之和，单据合计取明细之和，折扣 = 结算金额 / 现价金额，返利 = 结算金额 * 返利率。
        /// </summary>
        public void RefreshMove(DbBase db, string code)
        {
            db.Execute(@"update u_movestyle ms set nums = coalesce((select sum(nums) from u_movesub s where s.style_code = ms.id), 0)
where ms.code = @code;
update u_move a set sum_nums = t.n, sum_xmoney = t.x, sum_jmoney = t.s,
 discount = case when t.x = 0 then 0 else round(t.s / t.x, 4) end, sum_backmoney = round(t.s * coalesce(a.backrate, 0), 2)
from (select coalesce(sum(nums), 0) n, coalesce(sum(nums * x_price), 0) x, coalesce(sum(nums * s_price), 0) s
 from u_movesub where code = @code) t where a.id = @code;", new { code });
        }

        /// <summary>
        /// 款式明细数量取尺码明细之和，单据合计取明细之和。
        /// </summary>
        public void RefreshOutindentset(DbBase db, string id)
        {
            db.Execute(@"update u_outindentsetstyle a set nums = coalesce((select sum(nums) from u_outindentsetsub s
 where s.style_code = a.id), 0) where a.code = @id;
update u_outindentset o set znums = t.n, xpsums = t.x, spsums = t.s
from (select coalesce(sum(nums), 0) n, coalesce(sum(nums * x_price), 0) x, coalesce(sum(nums * s_price), 0) s
 from u_outindentsetsub where code = @id) t where o.id = @id;", new { id });
        }
    }
}
