// Stand-in for the platform: line prices of a bill refreshed from the styles' prices.
using System;
using Cloud.Public;
using Cloud.Public.BusinessLogic.domain;
using Cloud.Public.Entity;

namespace Cloud.Public.BusinessLogic.system
{
    public class BLStylePriceRefreshPublic
    {
        /// <summary>
        /// 收货差异单（u_outindentset）的单据类型。
        /// </summary>
        private const int Outindentset = 1000001;

        private readonly CloudParamEntity param;

        public BLStylePriceRefreshPublic(CloudParamEntity param)
        {
            this.param = param;
        }

        /// <summary>
        /// 明细的现价、结算价、成本价取款式资料的价格，折扣 = 结算价 / 现价，再刷新单据合计；
        /// 参数 type 为“差异”时改取 tmbox_id 所指发货单上同一 SKU 的价格。
        /// </summary>
        public void RefreshPricePublic(DbBase db, string id, int formType)
        {
            if (formType != Outindentset)
            {
                throw new ResultException("不支持此单据类型的价格刷新！");
            }
            CloudParameter type = param.Find("type");
            if (type != null && type.Value == "差异")
            {
                db.Execute(@"update u_outindentsetstyle a set x_price = m.x_price, discount = m.discount, s_price = m.s_price, j_cost = m.j_cost
from u_movestyle m where m.code = @bill and m.style_id = a.style_id and a.code = @id;
update u_outindentsetsub a set x_price = m.x_price, discount = m.discount, s_price = m.s_price, j_cost = m.j_cost
from u_movesub m where m.code = @bill and m.clothing_id = a.clothing_id and a.code = @id;", new { id, bill = param["tmbox_id"].Value });
            }
            else
            {
                const string set = @" set x_price = st.x_price, s_price = st.s_price, j_cost = st.j_cost,
 discount = case when st.x_price = 0 then 1 else round(st.s_price / st.x_price, 4) end ";
                db.Execute("update u_outindentsetstyle a" + set + "from b_style st where st.id = a.style_id and a.code = @id;"
                    + "update u_outindentsetsub a" + set + "from b_clothing c join b_style st on st.id = c.style_id"
                    + " where c.id = a.clothing_id and a.code = @id;", new { id });
            }
            new BLRefreshSummary().RefreshOutindentset(db, id);
        }
    }
}
