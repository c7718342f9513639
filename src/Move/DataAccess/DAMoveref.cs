using System;
using System.Collections.Generic;
using System.Data;
using Cloud.Public;

namespace BRARINO.Move.DataAccess
{
    /// <summary>
    /// 参照调拨通知单生成仓店调拨单的数据访问
    /// </summary>
    public class DAMoveref
    {
        public DbPageTable QueryMovePlan(DbBase db, DbPageTable page, CloudParamEntity p)
        {
            throw new NotImplementedException();
        }

        public DbObject GetMovePlan(DbBase db, string id)
        {
            throw new NotImplementedException();
        }

        public bool existMove(DbBase db, string planId)
        {
            throw new NotImplementedException();
        }

        public DbObject GetLogistics(DbBase db, string planId)
        {
            throw new NotImplementedException();
        }

        public void AddLogisticeItem(DbBase db, object item)
        {
            throw new NotImplementedException();
        }

        public DataTable GetMoveItem(DbBase db, string moveId)
        {
            throw new NotImplementedException();
        }
    }
}
