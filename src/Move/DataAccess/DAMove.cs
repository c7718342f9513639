using System;
using System.Collections.Generic;
using System.Data;
using Cloud.Public;

namespace BRARINO.Move.DataAccess
{
    /// <summary>
    /// 仓店调拨单数据访问（u_move, u_movestyle, u_movesub）
    /// </summary>
    public class DAMove
    {
        public DataTable querystyle(DbBase db, string id)
        {
            throw new NotImplementedException();
        }

        public string PatchSeachBillDetail(DbBase db, string ids)
        {
            throw new NotImplementedException();
        }

        public DataTable querysub(DbBase db, string id)
        {
            throw new NotImplementedException();
        }

        public DbPageTable query(DbBase db, DbPageTable dpt, CloudParamEntity p, DbArray data)
        {
            throw new NotImplementedException();
        }

        public DbPageTable query2(DbBase db, DbPageTable dpt, CloudParamEntity p, DbArray data)
        {
            throw new NotImplementedException();
        }

        public void add(DbBase db, object par)
        {
            throw new NotImplementedException();
        }

        public void edit(DbBase db, object par, string id)
        {
            throw new NotImplementedException();
        }

        public DbObject GetMovePlanInfo(DbBase db, string id)
        {
            throw new NotImplementedException();
        }

        public void del(DbBase db, string id, int formType)
        {
            throw new NotImplementedException();
        }

        public void updatesummany(DbBase db, string code)
        {
            throw new NotImplementedException();
        }

        public void delformlist(DbBase db, string id, string code)
        {
            throw new NotImplementedException();
        }

        public void delsub(DbBase db, string id)
        {
            throw new NotImplementedException();
        }

        public void editsub(DbBase db, object par, string id)
        {
            throw new NotImplementedException();
        }

        public DbObject check_status(DbBase db, string id)
        {
            throw new NotImplementedException();
        }

        public void batchdel(DbBase db, string ids, int formType)
        {
            throw new NotImplementedException();
        }

        public string insertCrossSubdata(DbBase db, string billid)
        {
            throw new NotImplementedException();
        }
    }
}
