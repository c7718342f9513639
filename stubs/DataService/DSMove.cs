// Stand-in for the platform: posting service of transfer bills (u_move).
using System;
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.Entity;

namespace Cloud.DataService.BusinessLogic
{
    /// <summary>
    /// 调拨单（u_move）的审核、登帐与按箱收货。
    /// </summary>
    public class DSMove : DSBillStates
    {
        public DSMove(CloudParamEntity param) : base("u_move")
        {
        }

        public void Unsure(DbBase db, string id)
        {
            UnsureBill(db, id);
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
