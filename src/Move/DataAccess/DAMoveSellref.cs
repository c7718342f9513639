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
            throw new NotImplementedException();
        }

        public DbObject GetMovePlan(DbBase db, string id)
        {
            throw new NotImplementedException();
        }

        public bool existMsell(DbBase db, string planId)
        {
            throw new NotImplementedException();
        }

        public DbObject GetLogistics(DbBase db, string planId)
        {
            throw new NotImplementedException();
        }

        public DataTable GetMoveItem(DbBase db, string msellId)
        {
            throw new NotImplementedException();
        }
    }
}
