// Stand-in for the platform: depot lock check.
using System;
using Cloud.Public;

namespace Cloud.Public.DataAccess.form
{
    public class BLFormCheckDomain
    {
        /// <summary>
        /// 日期（未给出时为今天）在店铺锁帐日期（b_depot.lock_date）当天或以前时为已锁帐。
        /// </summary>
        public bool CheckDepotLock(DbBase db, string depotId, DateTime date)
        {
            DbObject depot = db.QueryObject("select lock_date from b_depot where id = @id", new { id = depotId });
            return depot.GetValue("lock_date") != null && (date == DateTime.MinValue ? DateTime.Now : date).Date <= depot.GetDateTime("lock_date").Date;
        }
    }
}
