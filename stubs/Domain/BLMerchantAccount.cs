// Stand-in for the platform: merchant account balances.
using System;
using Cloud.Public;

namespace Cloud.Public.DataAccess.business
{
    public class BLMerchantAccount
    {
        /// <summary>
        /// 按已登帐的跨区调拨单重算记账商户（b_merchant.parentid）的账目：
        /// 发出为发货方结算金额，收入为收货方结算金额，余额 = 发出 - 收入。
        /// </summary>
        public void CalcMerchantAccount(DbBase db, string merchantId)
        {
            if (string.IsNullOrEmpty(merchantId)) return;
            db.Execute(@"insert into u_merchant_account(merchant_id, msell_out, msell_in, balance, calc_date)
select @id, t.msell_out, t.msell_in, t.msell_out - t.msell_in, now()
from (select
    coalesce(sum(case when coalesce(sm.parentid, sm.id) = @id then s.nums * s.s_price end), 0) as msell_out,
    coalesce(sum(case when coalesce(gm.parentid, gm.id) = @id then s.nums * s.get_s_price end), 0) as msell_in
    from u_msell a
    join u_msellstyle s on s.code = a.id
    left join b_merchant sm on sm.id = a.setmerchant_id
    left join b_merchant gm on gm.id = a.merchant_id
    where a.sure = 1) t
on conflict (merchant_id) do update set msell_out = excluded.msell_out, msell_in = excluded.msell_in,
    balance = excluded.balance, calc_date = excluded.calc_date", new { id = merchantId });
        }
    }
}
