// Stand-in for the platform: state check before a bill is changed.
using Cloud.Public;
using Cloud.Public.Entity;

namespace Cloud.Public.BusinessLogic.form
{
    public class BLFormCheckPublic
    {
        public BLFormCheckPublic(CloudParamEntity param)
        {
        }

        /// <summary>
        /// 单据（调拨单、跨区调拨单或调拨通知单）已审核、已登帐或已关闭时不允许修改。
        /// </summary>
        public void CheckBillStates(DbBase db, string id)
        {
            DbObject bill = db.QueryObject(@"select chk_sure, sure, ov_sure from u_move where id=@id
union all select chk_sure, sure, ov_sure from u_msell where id=@id
union all select chk_sure, sure, ov_sure from u_moveplan where id=@id", new { id });
            if (bill.IsEmpty())
            {
                throw new ResultException("单据不存在，不允许此操作！");
            }
            if (bill.GetInt32("ov_sure") > 0)
            {
                throw new ResultException("单据已关闭，不允许此操作！");
            }
            if (bill.GetInt32("sure") > 0)
            {
                throw new ResultException("单据已登帐，不允许此操作！");
            }
            if (bill.GetInt32("chk_sure") > 0)
            {
                throw new ResultException("单据已审核，不允许此操作！");
            }
        }
    }
}
