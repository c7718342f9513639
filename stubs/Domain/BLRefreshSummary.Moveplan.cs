// Stand-in for the platform: header totals of transfer notices (u_moveplan).
using System;
using Cloud.Public;

namespace Cloud.Public.BusinessLogic.domain
{
    public partial class BLRefreshSummary
    {
        /// <summary>
        /// 由明细重算通知单的总数量、现价金额、结算金额和收货方结算金额。
        /// </summary>
        public void RefreshMoveplan(DbBase db, string id)
        {
            db.Execute(@"update u_moveplan p set znums = t.nums, xpsums = t.xp, spsums = t.sp, getspsums = t.getsp
from (select coalesce(sum(nums), 0) as nums, coalesce(sum(nums * x_price), 0) as xp, coalesce(sum(nums * s_price), 0) as sp,
        coalesce(sum(nums * coalesce(get_s_price, s_price)), 0) as getsp
    from u_moveplansub where code = @id::varchar) t
where p.id = @id::varchar", new { id });
        }
    }
}
