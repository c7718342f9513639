// Stand-in for the platform: receiving steps of transfer bills (u_move).
using System;
using Cloud.Public;
using Cloud.Public.BusinessLogic;

namespace Cloud.Domain.BusinessLogic.business
{
    public partial class BLFormSureDomain
    {
        private readonly DbBase db;

        public BLFormSureDomain(CloudParamEntity param, DbBase db)
        {
            this.db = db;
        }

        /// <summary>
        /// 调拨单收货审核、反审核、登帐、反登帐（调用方已检查单据状态）。
        /// </summary>
        public void ChkSureMoveGet(EnumFormSureType type, string id, DateTime date, string comment)
        {
            Receive("u_move", type, id, date, comment);
        }

        /// <summary>
        /// 写单据的收货状态列。
        /// </summary>
        private void Receive(string table, EnumFormSureType type, string id, DateTime date, string comment)
        {
            string set;
            switch (type)
            {
                case EnumFormSureType.调拨收货审核:
                    set = "getchk_sure = 1, getchk_date = @date, getchk_operator = @op, get_comment = @comment";
                    break;
                case EnumFormSureType.调拨反收货审核:
                    set = "getchk_sure = 0, getchk_date = null, getchk_operator = null";
                    break;
                case EnumFormSureType.调拨收货登帐:
                    set = "get_sure = 1, getsure_date = @date, getsure_operator = @op, get_comment = @comment";
                    break;
                default:
                    set = "get_sure = 0, getsure_date = null, getsure_operator = null";
                    break;
            }
            db.Execute("update " + table + " set " + set + " where id = @id",
                new { id, date = date == DateTime.MinValue ? DateTime.Now : date, op = ApiDispatcher.UserName, comment });
        }
    }
}
