// Stand-in for the platform: approve and post steps shared by the posting services of u_move and u_msell.
using System;
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.Entity;

namespace Cloud.DataService.BusinessLogic
{
    /// <summary>
    /// 单据状态：审核（chk_sure, states 1）、登帐（sure, states 2）、收货（getchk_sure, get_sure）。
    /// 操作人为当前用户（ApiDispatcher.UserName）；没有日期时取当前时间。
    /// </summary>
    public class DSBillStates
    {
        private readonly string table;

        protected DSBillStates(string table)
        {
            this.table = table;
        }

        protected static DateTime Day(DateTime date)
        {
            return date == DateTime.MinValue ? DateTime.Now : date;
        }

        private DbObject Bill(DbBase db, string id)
        {
            DbObject bill = db.QueryObject("select chk_sure, sure, getchk_sure, get_sure from " + table + " where id = @id", new { id });
            if (bill.IsEmpty())
            {
                throw new ResultException("单据不存在，不允许此操作！");
            }
            return bill;
        }

        private void Set(DbBase db, string id, string columns, DateTime date, string comment)
        {
            db.Execute("update " + table + " set " + columns + " where id = @id",
                new { id, date = Day(date), op = ApiDispatcher.UserName, comment });
        }

        public void ChkSure(DbBase db, string id, DateTime date, string comment)
        {
            DbObject bill = Bill(db, id);
            if (bill.GetInt32("sure") > 0)
            {
                throw new ResultException("单据已登帐，不允许此操作！");
            }
            if (bill.GetInt32("chk_sure") > 0)
            {
                throw new ResultException("单据已审核，不允许此操作！");
            }
            Set(db, id, "states = 1, chk_sure = 1, chk_date = @date, chk_operator = @op, chk_comment = @comment", date, comment);
        }

        public virtual void Sure(DbBase db, string id, DateTime date, string comment)
        {
            DbObject bill = Bill(db, id);
            if (bill.GetInt32("sure") > 0)
            {
                throw new ResultException("单据已登帐，不允许此操作！");
            }
            if (bill.GetInt32("chk_sure") == 0)
            {
                throw new ResultException("单据未审核，不允许登帐！");
            }
            Set(db, id, "states = 2, sure = 1, sure_date = @date, sure_operator = @op, sure_comment = @comment", date, comment);
        }

        public void UnChksure(DbBase db, string id)
        {
            DbObject bill = Bill(db, id);
            if (bill.GetInt32("chk_sure") == 0)
            {
                throw new ResultException("单据未审核，不允许此操作！");
            }
            if (bill.GetInt32("sure") > 0)
            {
                throw new ResultException("单据已登帐，不允许此操作！");
            }
            Set(db, id, "states = 0, chk_sure = 0, chk_date = null, chk_operator = null, chk_comment = null", DateTime.MinValue, null);
        }

        /// <summary>
        /// 反登帐：收货方未审核、未登帐时。
        /// </summary>
        protected void UnsureBill(DbBase db, string id)
        {
            DbObject bill = Bill(db, id);
            if (bill.GetInt32("sure") == 0)
            {
                throw new ResultException("单据未登帐，不允许此操作！");
            }
            if (bill.GetInt32("getchk_sure") > 0 || bill.GetInt32("get_sure") > 0)
            {
                throw new ResultException("单据已收货，不允许此操作！");
            }
            Set(db, id, "states = 1, sure = 0, sure_date = null, sure_operator = null, sure_comment = null", DateTime.MinValue, null);
        }
    }
}
