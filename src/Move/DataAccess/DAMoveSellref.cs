/*
 * Data access for building cross-region shipment bills (u_msell) from transfer notices. It works
 * like DAMoveref but fixes notice d_type 1 and the u_msell tables, and reuses DAMoveref for notice
 * paging, the latest logistics row and detail lines.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Cloud.Public;

namespace BRARINO.Move.DataAccess
{
    /// <summary>
    /// 参照跨区调拨通知单生成跨区调拨发货单的数据访问
    /// </summary>
    public class DAMoveSellref
    {
        public DbPageTable QueryMovePlan(DbBase db, DbPageTable pgt, CloudParamEntity p)
        {
            return DAMoveref.QueryPlans(db, pgt, p, 1);
        }

        public DbObject GetMovePlan(DbBase db, string id)
        {
            return db.QueryObject("select * from u_moveplan where id=@id and d_type=1", new { id });
        }

        public bool existMsell(DbBase db, string planId)
        {
            // Checks whether any u_msell bill already points at this notice through cz_id.
            return db.ExecuteScalar("select 1 from u_msell where cz_id=@id", new { id = planId }) != null;
        }

        public DbObject GetLogistics(DbBase db, string planId)
        {
            return new DAMoveref().GetLogistics(db, planId);
        }

        public DataTable GetMoveItem(DbBase db, string msellId)
        {
            return DAMoveref.GetLines(db, "u_msellsub", msellId);
        }
    }
}
