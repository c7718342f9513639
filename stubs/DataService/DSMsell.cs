// Stand-in for the platform: posting service of cross-region bills (u_msell).
using System;
using Cloud.DataService.BusinessLogic;
using Cloud.Public;
using Cloud.Public.DataAccess.business;

namespace Cloud.DataService
{
    /// <summary>
    /// 跨区调拨发货单（u_msell）的审核与登帐；登帐、反登帐时重算发货、收货商户的账目。
    /// </summary>
    public class DSMsell : DSBillStates
    {
        public DSMsell(CloudParamEntity param) : base("u_msell")
        {
        }

        public override void Sure(DbBase db, string id, DateTime date, string comment)
        {
            base.Sure(db, id, date, comment);
            CalcAccounts(db, id);
        }

        public void UnSure(DbBase db, string id)
        {
            UnsureBill(db, id);
            CalcAccounts(db, id);
        }

        private static void CalcAccounts(DbBase db, string id)
        {
            var account = new BLMerchantAccount();
            foreach (DbObject m in db.QueryArray(@"select coalesce(m.parentid, m.id) as id from u_msell a
join b_merchant m on m.id in (a.setmerchant_id, a.merchant_id) where a.id = @id", new { id }))
            {
                account.CalcMerchantAccount(db, m.GetString("id"));
            }
        }
    }
}
