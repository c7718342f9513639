// Stand-in for the platform: checks before a transfer notice is posted.
using System;
using Cloud.Public;
using Cloud.Public.DataAccess.form;
using Cloud.Public.Domain.business;
using Cloud.Public.Entity;

namespace Cloud.Public.BusinessLogic.form
{
    public class BLFormCheckCommon
    {
        public BLFormCheckCommon(CloudParamEntity param)
        {
        }

        /// <summary>
        /// 发货仓库的锁帐日期及以前不允许登帐。
        /// </summary>
        public void CheckLockzmDate(DbBase db, string depotId, DateTime date)
        {
            if (new BLFormCheckDomain().CheckDepotLock(db, depotId, date))
            {
                throw new ResultException("单据日期已锁帐，不允许此操作！");
            }
        }

        /// <summary>
        /// 仓店调拨通知单（d_type 0）能否登帐；tag 0 可以，否则 tagMsg 为原因。
        /// </summary>
        public FormCheckCommon GetMovePlan(DbBase db, string id)
        {
            return Check(db, id, 0);
        }

        /// <summary>
        /// 跨区调拨通知单（d_type 1）能否登帐。
        /// </summary>
        public FormCheckCommon GetMsellPlan(DbBase db, string id)
        {
            return Check(db, id, 1);
        }

        private static FormCheckCommon Check(DbBase db, string id, int dType)
        {
            DbObject plan = db.QueryObject(@"select d_type, sure, ov_sure,
    (select coalesce(sum(nums), 0) from u_moveplansub s where s.code = p.id) as nums
from u_moveplan p where id=@id", new { id });
            string msg = plan.IsEmpty() ? "单据不存在，不允许此操作！"
                : plan.GetInt32("d_type") != dType ? "单据类型不符，不允许此操作！"
                : plan.GetInt32("ov_sure") > 0 ? "单据已关闭，不允许此操作！"
                : plan.GetInt32("sure") > 0 ? "单据已登帐，不允许此操作！"
                : plan.GetInt32("nums") <= 0 ? "单据没有明细数量，不允许登帐！"
                : null;
            return new FormCheckCommon { tag = msg == null ? 0 : 1, tagMsg = msg };
        }
    }
}

namespace Cloud.Public.Domain.business
{
    public class FormCheckCommon
    {
        public int tag { get; set; }
        public string tagMsg { get; set; }
    }
}
