// Stand-in for the platform: posting service of transfer notices (u_moveplan).
using System;
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.BusinessLogic.form;
using Cloud.Public.Entity;

namespace Cloud.DataService.BusinessLogic
{
    /// <summary>
    /// 通知单状态：states 0 草稿 / 1 已申请（chk_sure）/ 2 已登帐（sure）；ov_sure 已全部生成下级单据。
    /// </summary>
    public class DSMovePlan
    {
        private readonly CloudParamEntity param;

        public DSMovePlan(CloudParamEntity param)
        {
            this.param = param;
        }

        private static DbObject GetPlan(DbBase db, string id)
        {
            DbObject plan = db.QueryObject("select * from u_moveplan where id=@id", new { id });
            if (plan.IsEmpty())
            {
                throw new ResultException("单据不存在，不允许此操作！");
            }
            return plan;
        }

        public void ChkSure(DbBase db, string id, DateTime date, string comment)
        {
            DbObject plan = GetPlan(db, id);
            if (plan.GetInt32("chk_sure") > 0 || plan.GetInt32("sure") > 0)
            {
                throw new ResultException("单据已审核，不允许此操作！");
            }
            db.Execute(@"update u_moveplan set chk_sure=1, states=1, chk_date=@date, chk_operator=@user, chk_comment=@comment
where id=@id", new { id, date, comment, user = ApiDispatcher.UserName });
        }

        public void Sure(DbBase db, string id, DateTime date, string comment)
        {
            DbObject plan = GetPlan(db, id);
            if (plan.GetInt32("sure") > 0)
            {
                throw new ResultException("单据已登帐，不允许此操作！");
            }
            new BLFormCheckCommon(param).CheckLockzmDate(db, plan.GetString("setdepot_id"), date);
            db.Execute(@"update u_moveplan set chk_sure=1, chk_date=coalesce(chk_date, @date), chk_operator=coalesce(chk_operator, @user),
    sure=1, states=2, sure_date=@date, sure_operator=@user, sure_comment=@comment
where id=@id", new { id, date, comment, user = ApiDispatcher.UserName });
        }

        public void UnChksure(DbBase db, string id)
        {
            DbObject plan = GetPlan(db, id);
            if (plan.GetInt32("sure") > 0)
            {
                throw new ResultException("单据已登帐，不允许此操作！");
            }
            if (plan.GetInt32("chk_sure") == 0)
            {
                throw new ResultException("单据未审核，不允许此操作！");
            }
            db.Execute(@"update u_moveplan set chk_sure=0, states=0, chk_date=null, chk_operator=null, chk_comment=null
where id=@id", new { id });
        }

        public void Unsure(DbBase db, string id)
        {
            DbObject plan = GetPlan(db, id);
            if (plan.GetInt32("sure") == 0)
            {
                throw new ResultException("单据未登帐，不允许此操作！");
            }
            if (db.ExecuteScalar("select 1 from u_move where cz_id=@id union all select 1 from u_msell where cz_id=@id", new { id }) != null)
            {
                throw new ResultException("单据已生成调拨单，不允许撤消登帐！");
            }
            new BLFormCheckCommon(param).CheckLockzmDate(db, plan.GetString("setdepot_id"), plan.GetDateTime("sure_date"));
            db.Execute(@"update u_moveplan set sure=0, states=1, sure_date=null, sure_operator=null, sure_comment=null
where id=@id", new { id });
        }

        public void Del(DbBase db, string id)
        {
            db.Execute(@"delete from u_moveplansub where code=@id;
delete from u_moveplanstyle where code=@id;
delete from u_form_refsub where code=@id;
delete from u_logistics where code=@id;
delete from u_moveplan where id=@id;", new { id });
        }

        /// <summary>
        /// 重算通知单的已发数量（由其调拨单与跨区调拨单的明细），全部发完时 ov_sure=1，否则为 0。
        /// 删除由通知单生成的单据后调用，数量即退回通知单。
        /// </summary>
        public void OvSureMove(DbBase db, string planId)
        {
            if (string.IsNullOrEmpty(planId)) return;
            db.Execute(@"insert into u_form_refsub(code, mvfc_nums, kqfc_nums)
select @id::varchar,
    (select coalesce(sum(s.nums), 0) from u_movesub s join u_move m on m.id = s.code where m.cz_id = @id::varchar),
    (select coalesce(sum(s.nums), 0) from u_msellsub s join u_msell m on m.id = s.code where m.cz_id = @id::varchar)
on conflict (code) do update set mvfc_nums = excluded.mvfc_nums, kqfc_nums = excluded.kqfc_nums;
update u_moveplan p set ov_sure = case when t.nums > 0 and r.mvfc_nums + r.kqfc_nums >= t.nums then 1 else 0 end
from u_form_refsub r, (select coalesce(sum(nums), 0) as nums from u_moveplansub where code = @id::varchar) t
where p.id = @id::varchar and r.code = p.id;", new { id = planId });
        }

        public void OvSureMsell(DbBase db, string planId)
        {
            OvSureMove(db, planId);
        }
    }
}
