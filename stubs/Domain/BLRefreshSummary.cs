// Stand-in for the platform: header totals of outgoing difference bills (u_outindentset).
using System;
using Cloud.Public;

namespace Cloud.Public.BusinessLogic.domain
{
    public partial class BLRefreshSummary
    {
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
