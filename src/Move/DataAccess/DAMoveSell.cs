using System;
using System.Collections.Generic;
using System.Data;
using Cloud.Public;

namespace BRARINO.Move.DataAccess
{
    /// <summary>
    /// 跨区调拨发货单数据访问（u_msell, u_msellstyle, u_msellsub）
    /// </summary>
    public class DAMoveSell
    {
        public DataTable querystyle(DbBase db, string id)
        {
            throw new NotImplementedException();
        }

        public DataTable querysub(DbBase db, string id)
        {
            throw new NotImplementedException();
        }

        public DbPageTable query(DbBase db, DbPageTable dt, CloudParamEntity p)
        {
            throw new NotImplementedException();
        }

        public DbPageTable query2(DbBase db, DbPageTable dt, CloudParamEntity p)
        {
            throw new NotImplementedException();
        }

        public void add(DbBase db, object data)
        {
            throw new NotImplementedException();
        }

        public void edit(DbBase db, object data, string id)
        {
            throw new NotImplementedException();
        }

        public DbObject GetMSellPlanInfo(DbBase db, string id)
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

        public void editsub(DbBase db, object data, string id)
        {
            throw new NotImplementedException();
        }

        public DbObject check_status(DbBase db, string code)
        {
            throw new NotImplementedException();
        }

        public DbArray getGetstyle(DbBase db, object p)
        {
            throw new NotImplementedException();
        }

        public void updateGetPrice(DbBase db, object data, string lineId, string code)
        {
            throw new NotImplementedException();
        }

        public void batchdel(DbBase db, string ids, int formType)
        {
            throw new NotImplementedException();
        }

        public DbObject getItem(DbBase db, string id)
        {
            throw new NotImplementedException();
        }

        public object getFormSub(DbBase db, string id)
        {
            throw new NotImplementedException();
        }

        public void update_u_finan_price(DbBase db, string pid, string code)
        {
            throw new NotImplementedException();
        }

        public string insertCrossSubdata(DbBase db, string id)
        {
            throw new NotImplementedException();
        }
    }
}
