// Stand-in for the platform: posting service of transfer bills (u_move).
using System;
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.Entity;

namespace Cloud.DataService.BusinessLogic
{
    /// <summary>
    /// 调拨单状态：审核（chk_sure, states 1）、登帐（sure, states 2）、收货（getchk_sure, get_sure）。
    /// 操作人为当前用户（ApiDispatcher.UserName）。
    /// </summary>
    public class DSMove
    {
        public DSMove(CloudParamEntity param)
        {
        }

        private static DbObject Bill(DbBase db, string id)
        {
            DbObject bill = db.QueryObject("select chk_sure, sure, getchk_sure, get_sure from u_move where id = @id", new { id });
            if (bill.IsEmpty())
            {
                throw new ResultException("单据不存在，不允许此操作！");
            }
            return bill;
        }

        private static DateTime Day(DateTime date)
        {
            return date == DateTime.MinValue ? DateTime.Now : date;
        }

        public void ChkSure(DbBase db, string id, DateTime date, string comment)
        {
            DbObject bill = Bill(db, id);
            if (bill.GetInt32("chk_sure") > 0)
            {
                throw new ResultException("单据已审核，不允许此操作！");
            }
            db.Execute(@"update u_move set states = 1, chk_sure = 1, chk_date = @date, chk_operator = @op, chk_comment = @comment
where id = @id", new { id, date = Day(date), op = ApiDispatcher.UserName, comment });
        }

        public void Sure(DbBase db, string id, DateTime date, string comment)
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
            db.Execute(@"update u_move set states = 2, sure = 1, sure_date = @date, sure_operator = @op, sure_comment = @comment
where id = @id", new { id, date = Day(date), op = ApiDispatcher.UserName, comment });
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
            db.Execute(@"update u_move set states = 0, chk_sure = 0, chk_date = null, chk_operator = null, chk_comment = null
where id = @id", new { id });
        }

        public void Unsure(DbBase db, string id)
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
            db.Execute(@"update u_move set states = 1, sure = 0, sure_date = null, sure_operator = null, sure_comment = null
where id = @id", new { id });
        }

        /// <summary>
        /// 按箱收货确认：收货审核并登帐。id 为调拨单或合并发货单（u_movejh，其中的调拨单一并收货）。
        /// </summary>
        public void GetSure(DbBase db, string id, DateTime date, string comment)
        {
            DbObject bill = db.QueryObject(@"select 'u_move' as tb, sure, get_sure from u_move where id = @id
union all select 'u_movejh', sure, get_sure from u_movejh where id = @id", new { id });
            if (bill.IsEmpty())
            {
                throw new ResultException("单据不存在，不允许此操作！");
            }
            if (bill.GetInt32("sure") == 0)
            {
                throw new ResultException("单据未登帐，不允许收货！");
            }
            if (bill.GetInt32("get_sure") > 0)
            {
                throw new ResultException("单据已收货登帐，不允许此操作！");
            }
            const string set = @" set getchk_sure = 1, getchk_date = @date, getchk_operator = @op, get_sure = 1,
 getsure_date = @date, getsure_operator = @op, get_comment = @comment ";
            db.Execute("update " + bill.GetString("tb") + set + "where id = @id; update u_move" + set
                + "where id in (select move_id from u_movejhsub where code = @id);",
                new { id, date = Day(date), op = ApiDispatcher.UserName, comment });
        }
    }
}
