// Stand-in for the platform: header totals of cross-region bills (u_msell).
using System;
using Cloud.Public;

namespace Cloud.Public.BusinessLogic.domain
{
    public partial class BLRefreshSummary
    {
        /// <summary>
        /// 尺码明细取款式明细的价格，款式明细取尺码明细的数量合计，表头取款式明细的数量和金额合计。
        /// </summary>
        public void RefreshMsell(DbBase db, string code)
        {
            db.Execute(@"update u_msellsub b set x_price = s.x_price, discount = s.discount, s_price = s.s_price,
    j_price = s.j_price, j_cost = s.j_cost, get_x_price = s.get_x_price, get_discount = s.get_discount,
    get_s_price = s.get_s_price
from u_msellstyle s where s.id = b.style_code and s.code = @code;
update u_msellstyle s set nums = (select coalesce(sum(b.nums), 0) from u_msellsub b where b.style_code = s.id)
where s.code = @code;
update u_msell a set sh_nums = t.nums, msum = t.msum, mmum = t.mmum, bbsum = t.bbsum
from (select coalesce(sum(nums), 0) as nums, coalesce(sum(nums * x_price), 0) as msum,
        coalesce(sum(nums * s_price), 0) as mmum, coalesce(sum(nums * get_s_price), 0) as bbsum
    from u_msellstyle where code = @code) t
where a.id = @code;", new { code });
        }
    }
}
