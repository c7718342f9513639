// Stand-in for the platform: posting service of cross-region bills (u_msell).
using System;
using Cloud.Public;
using Cloud.Public.DataAccess.business;
using Cloud.Public.Entity;

namespace Cloud.DataService
{
    public class DSMsell
    {
        public DSMsell(CloudParamEntity param)
        {
        }

        /// <summary>
        /// 审核：未审核、未登帐的单据。
        /// </summary>
        public void ChkSure(DbBase db, string id, DateTime date, string comment)
        {
            DbObject bill = Get(db, id);
            if (bill.GetInt32("sure") > 0) throw new ResultException("单据已登帐，不允许此操作！");
            if (bill.GetInt32("chk_sure") > 0) throw new ResultException("单据已审核，不允许此操作！");
            db.Update("u_msell", new { chk_sure = 1, chk_date = Day(date), chk_comment = comment }, new { id });
        }

        /// <summary>
        /// 登帐：已审核、未登帐的单据；重算发货、收货商户的账目。
        /// </summary>
        public void Sure(DbBase db, string id, DateTime date, string comment)
        {
            DbObject bill = Get(db, id);
            if (bill.GetInt32("sure") > 0) throw new ResultException("单据已登帐，不允许此操作！");
            if (bill.GetInt32("chk_sure") == 0) throw new ResultException("单据未审核，不允许登帐！");
            db.Update("u_msell", new { sure = 1, sure_date = Day(date), sure_comment = comment }, new { id });
            CalcAccounts(db, id);
        }

        /// <summary>
        /// 反审核：已审核、未登帐的单据。
        /// </summary>
        public void UnChksure(DbBase db, string id)
        {
            DbObject bill = Get(db, id);
            if (bill.GetInt32("sure") > 0) throw new ResultException("单据已登帐，不允许反审核！");
            if (bill.GetInt32("chk_sure") == 0) throw new ResultException("单据未审核，不允许反审核！");
            db.Update("u_msell", new { chk_sure = 0, chk_date = (object)null, chk_operator = (object)null, chk_comment = (object)null }, new { id });
        }

        /// <summary>
        /// 反登帐：已登帐、收货方未审核的单据；重算发货、收货商户的账目。
        /// </summary>
        public void UnSure(DbBase db, string id)
        {
            DbObject bill = Get(db, id);
            if (bill.GetInt32("sure") == 0) throw new ResultException("单据未登帐，不允许反登帐！");
            if (bill.GetInt32("getchk_sure") > 0 || bill.GetInt32("get_sure") > 0)
                throw new ResultException("单据已收货，不允许反登帐！");
            db.Update("u_msell", new { sure = 0, sure_date = (object)null, sure_operator = (object)null, sure_comment = (object)null }, new { id });
            CalcAccounts(db, id);
        }

        private static DbObject Get(DbBase db, string id)
        {
            DbObject bill = db.QueryObject("select chk_sure, sure, getchk_sure, get_sure from u_msell where id = @id", new { id });
            if (bill.IsEmpty()) throw new ResultException("单据不存在，不允许此操作！");
            return bill;
        }

        private static DateTime Day(DateTime date)
        {
            return date == DateTime.MinValue ? DateTime.Now : date;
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
