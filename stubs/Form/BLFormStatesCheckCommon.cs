// Stand-in for the platform: bill and lock-date check before a state change.
using System;
using Cloud.Public;
using Cloud.Public.DataAccess.form;
using Cloud.Public.Entity;

namespace Cloud.Public.BusinessLogic.form
{
    public class BLFormStatesCheckCommon
    {
        public BLFormStatesCheckCommon(CloudParamEntity param)
        {
        }

        /// <summary>
        /// 单据须存在，且日期不在收货地的锁帐期内。
        /// </summary>
        public void CheckForm(DbBase db, EnumFormType formType, DbObject form)
        {
            string table = formType == EnumFormType.FormType_GetMoveSell ? "u_msell" : "u_move";
            DbObject bill = db.QueryObject("select depot_id from " + table + " where id = @id", new { id = form.GetString("id") });
            if (bill.IsEmpty())
            {
                throw new ResultException("单据不存在，不允许此操作！");
            }
            if (new BLFormCheckDomain().CheckDepotLock(db, bill.GetString("depot_id"), form.GetDateTime("date")))
            {
                throw new ResultException("单据日期已锁帐，不允许此操作！");
            }
        }
    }
}
