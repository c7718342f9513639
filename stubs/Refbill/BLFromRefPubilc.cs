// Stand-in for the platform: bills built from a transfer notice.
using System;
using System.Collections.Generic;
using Cloud.DataService.BusinessLogic;
using Cloud.Public;
using Cloud.Public.BusinessLogic.domain;
using Cloud.Public.DataAccess.system;
using Cloud.Public.Entity;

namespace Cloud.Public.BusinessLogic.refbill
{
    /// <summary>
    /// 由已登帐的通知单生成单据：单据取通知单尚未发出的数量（cz_id 为通知单 id），
    /// 再重算通知单的已发数量（u_form_refsub），全部发出时通知单 ov_sure=1。
    /// </summary>
    public class BLFromRefPubilc
    {
        private const string StyleCols = "boxid, style_id, x_price, discount, s_price, j_price, j_cost, comment, get_s_price, get_x_price, get_discount";
        private const string SubCols = "clothing_id, j_cost, j_price, x_price, discount, s_price, comment, get_s_price, get_x_price, get_discount";

        /// <summary>
        /// 仓店调拨通知单（d_type 0）生成仓店调拨单 u_move。
        /// </summary>
        public void MoveRefMovePlan(DbBase db, string id, string planId, BaseBusiness self)
        {
            string code = Check(db, planId, 0, self, EnumFormType.移仓发货通知单, id);
            db.Execute(@"insert into u_move(id, states, code, bill, cz_id, cz_code, selltype, salestype, getselltype, d_type,
    setmerchant_id, setdepot_id, depot_id, merchant_id, set_date, get_date, setdate, comment, backrate, backdate,
    createtime, creator_id, creator)
select @id, 0, @code, bill, id, code, selltype, salestype, getselltype, 0,
    setmerchant_id, setdepot_id, depot_id, merchant_id, set_date, get_date, @now, comment, backrate, backdate,
    @now, @user_id, @user_name
from u_moveplan where id=@plan_id", new { id, code, plan_id = planId, now = self.GetDate, user_id = self.UserId, user_name = self.UserName });
            AddLines(db, id, planId, self, "u_movestyle", "u_movesub");
            new BLRefreshSummary().RefreshMove(db, id);
            new DSMovePlan(self.Params).OvSureMove(db, planId);
        }

        /// <summary>
        /// 跨区调拨通知单（d_type 1）生成跨区调拨发货单 u_msell。
        /// </summary>
        public void MoveSellRefMovePlan(DbBase db, string id, string planId, BaseBusiness self)
        {
            string code = Check(db, planId, 1, self, EnumFormType.FormType_Msell, id);
            db.Execute(@"insert into u_msell(id, states, code, bill, cz_id, cz_code, salestype, selltype, getselltype, d_type,
    setmerchant_id, setdepot_id, depot_id, merchant_id, set_date, get_date, rq, comment, backrate, backdate,
    time, creater, createname)
select @id, 0, @code, bill, id, code, salestype, selltype, getselltype, 0,
    setmerchant_id, setdepot_id, depot_id, merchant_id, set_date, get_date, @now, comment, backrate, backdate,
    @now, @user_id, @user_name
from u_moveplan where id=@plan_id", new { id, code, plan_id = planId, now = self.GetDate, user_id = self.UserId, user_name = self.UserName });
            AddLines(db, id, planId, self, "u_msellstyle", "u_msellsub");
            new BLRefreshSummary().RefreshMsell(db, id);
            new DSMovePlan(self.Params).OvSureMsell(db, planId);
        }

        /// <summary>
        /// 通知单须存在、类型相符、已登帐且未关闭（行加锁，防止同时生成两张）；返回新单据编号。
        /// </summary>
        private static string Check(DbBase db, string planId, int dType, BaseBusiness self, EnumFormType formType, string id)
        {
            DbObject plan = db.QueryObject("select d_type, sure, ov_sure from u_moveplan where id=@id for update", new { id = planId });
            if (plan.IsEmpty())
            {
                throw new ResultException("单据不存在，不允许此操作！");
            }
            if (plan.GetInt32("d_type") != dType)
            {
                throw new ResultException("单据类型不符，不允许此操作！");
            }
            if (plan.GetInt32("sure") == 0)
            {
                throw new ResultException("通知单未登帐，不允许生成调拨单！");
            }
            if (plan.GetInt32("ov_sure") > 0)
            {
                throw new ResultException("单据已关闭，不允许此操作！");
            }
            return new DASystemFormBill().GetID(db, formType, self.UserId, id);
        }

        /// <summary>
        /// 明细取通知单每个 SKU 的未发数量：已由其它单据发出的数量先从通知单明细中依次扣除。
        /// </summary>
        private static void AddLines(DbBase db, string id, string planId, BaseBusiness self, string styleTable, string subTable)
        {
            var taken = new Dictionary<string, int>();
            foreach (DbObject row in db.QueryArray(@"select s.clothing_id, s.nums from u_movesub s join u_move m on m.id = s.code where m.cz_id = @id
union all select s.clothing_id, s.nums from u_msellsub s join u_msell m on m.id = s.code where m.cz_id = @id", new { id = planId }))
            {
                string key = row.GetString("clothing_id") ?? "";
                taken[key] = (taken.TryGetValue(key, out int n) ? n : 0) + row.GetInt32("nums");
            }
            var styles = new Dictionary<string, string>();
            var styleNums = new Dictionary<string, int>();
            foreach (DbObject sub in db.QueryArray("select id, style_code, clothing_id, nums from u_moveplansub where code=@id order by style_code, id", new { id = planId }))
            {
                string key = sub.GetString("clothing_id") ?? "";
                int left = taken.TryGetValue(key, out int t) ? t : 0;
                int done = Math.Max(0, Math.Min(sub.GetInt32("nums"), left));
                taken[key] = left - done;
                int take = sub.GetInt32("nums") - done;
                if (take <= 0) continue;
                string styleCode = sub.GetString("style_code");
                if (!styles.ContainsKey(styleCode))
                {
                    styles[styleCode] = self.NewId;
                    styleNums[styleCode] = 0;
                }
                styleNums[styleCode] += take;
                db.Execute(string.Format(@"insert into {0}(id, code, style_code, nums, {1})
select @new_id, @code, @style_code, @nums, {1} from u_moveplansub where id=@id", subTable, SubCols),
                    new { new_id = self.NewId, code = id, style_code = styles[styleCode], nums = take, id = sub.GetString("id") });
            }
            if (styles.Count == 0)
            {
                throw new ResultException("通知单已全部发出，不允许此操作！");
            }
            foreach (var style in styles)
            {
                db.Execute(string.Format(@"insert into {0}(id, code, nums, {1})
select @new_id, @code, @nums, {1} from u_moveplanstyle where id=@id", styleTable, StyleCols),
                    new { new_id = style.Value, code = id, nums = styleNums[style.Key], id = style.Key });
            }
        }
    }
}
