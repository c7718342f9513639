// Stand-in for the platform: receiving steps of cross-region bills (u_msell).
using System;
using Cloud.Public;
using Cloud.Public.Entity;

namespace Cloud.Domain.BusinessLogic.business
{
    public partial class BLFormSureDomain
    {
        /// <summary>
        /// 收货审核、收货登帐、反收货审核、反收货登帐；发货方须已登帐，步骤须按顺序。
        /// </summary>
        public void ChkSureMoveSellGet(EnumFormSureType type, string id, DateTime date, string comment)
        {
            DbObject bill = db.QueryObject("select sure, getchk_sure, get_sure from u_msell where id = @id", new { id });
            if (bill.IsEmpty()) throw new ResultException("单据不存在，不允许此操作！");
            bool chk = bill.GetInt32("getchk_sure") > 0, sure = bill.GetInt32("get_sure") > 0;
            switch (type)
            {
                case EnumFormSureType.FormSure_GetChkSure:
                    if (bill.GetInt32("sure") == 0) throw new ResultException("单据未登帐，不允许收货审核！");
                    if (chk || sure) throw new ResultException("单据已收货审核，不允许此操作！");
                    break;
                case EnumFormSureType.FormSure_GetSure:
                    if (!chk || sure) throw new ResultException("单据未收货审核或已收货登帐，不允许收货登帐！");
                    break;
                case EnumFormSureType.FormSure_UnChkGetSure:
                    if (!chk || sure) throw new ResultException("单据未收货审核或已收货登帐，不允许反收货审核！");
                    break;
                case EnumFormSureType.FormSure_UnGetSure:
                    if (!sure) throw new ResultException("单据未收货登帐，不允许反收货登帐！");
                    break;
            }
            Receive("u_msell", type, id, date, comment);
        }
    }
}
