using System;
using System.Collections.Generic;
using System.Data;
using Cloud.Public;

namespace BRARINO.Move.DataAccess
{
    /// <summary>
    /// 调拨通知单数据访问（u_moveplan, u_moveplanstyle, u_moveplansub）
    /// </summary>
    public class DAMovePlan
    {
        public DataTable querystyle(DbBase db, string id)
        {
            throw new NotImplementedException();
        }

        public DataTable querysub(DbBase db, string id)
        {
            throw new NotImplementedException();
        }

        public DbPageTable query(DbBase db, DbPageTable dpt, CloudParamEntity p, int moveFormType, int msellFormType)
        {
            throw new NotImplementedException();
        }

        public DbPageTable query2(DbBase db, DbPageTable dpt, CloudParamEntity p, int moveFormType, int msellFormType)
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

        public void updatesummany(DbBase db, string code)
        {
            throw new NotImplementedException();
        }

        public DbObject getQuotaSp(DbBase db, string id)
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

        public DbArray getGetstyle(DbBase db, object p)
        {
            throw new NotImplementedException();
        }

        public void updateGetPrice(DbBase db, object data, string lineId, string id)
        {
            throw new NotImplementedException();
        }

        public void batchdel(DbBase db, string ids, int formType)
        {
            throw new NotImplementedException();
        }

        public DbArray getDataSub(DbBase db, string id)
        {
            throw new NotImplementedException();
        }

        public DbObject getItem(DbBase db, string id)
        {
            throw new NotImplementedException();
        }

        public void RefreshSetdepotDHdis(DbBase db, string id, string setdepotId)
        {
            throw new NotImplementedException();
        }

        public void RefreshdepotDHdis(DbBase db, string id, string depotId)
        {
            throw new NotImplementedException();
        }

        public DbArray InsertAndQueryOKItems(DbBase db, string tmpTable, string typename, string module, string userId, string userName)
        {
            throw new NotImplementedException();
        }

        public string CreateTMP(DbFactory db, string columns)
        {
            throw new NotImplementedException();
        }

        public string insertCrossSubdata(DbBase db, string id)
        {
            throw new NotImplementedException();
        }
    }
}
