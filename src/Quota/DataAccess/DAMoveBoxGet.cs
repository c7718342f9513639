using System;
using System.Collections.Generic;
using System.Data;
using Cloud.Public;

namespace BRARINO.Quota.DataAccess
{
    /// <summary>
    /// 按箱收货与收货差异单数据访问
    /// </summary>
    public class DAMoveBoxGet
    {
        public DbPageTable PageQuery(DbBase db, DbPageTable dt, CloudParamEntity p)
        {
            throw new NotImplementedException();
        }

        public DbObject getItem(DbBase db, string czId, int formType)
        {
            throw new NotImplementedException();
        }

        public void updateSub(DbBase db, object set, object where)
        {
            throw new NotImplementedException();
        }

        public DbObject getBoxSub(DbBase db, string boxId, string clothingId)
        {
            throw new NotImplementedException();
        }

        public void addSubClothing(DbBase db, object a)
        {
            throw new NotImplementedException();
        }

        public DbObject getNewClothingItem(DbBase db, object a)
        {
            throw new NotImplementedException();
        }

        public void updateGetSub2(DbBase db, string boxId, string userName)
        {
            throw new NotImplementedException();
        }

        public DbObject getBoxItem(DbBase db, string id)
        {
            throw new NotImplementedException();
        }

        public void editBoxItem(DbBase db, object data, string id)
        {
            throw new NotImplementedException();
        }

        public void updateGetSub3(DbBase db, string code)
        {
            throw new NotImplementedException();
        }

        public bool existsSellTMBox(DbBase db, string code)
        {
            throw new NotImplementedException();
        }

        public bool existsSellTMBoxNoSure(DbBase db, string code)
        {
            throw new NotImplementedException();
        }

        public DbObject getSellItem(DbBase db, string id)
        {
            throw new NotImplementedException();
        }

        public DbObject getSellJhItem(DbBase db, string id)
        {
            throw new NotImplementedException();
        }

        public string InsertcyTemptable(DbBase db, string id)
        {
            throw new NotImplementedException();
        }

        public string InsertcyTemptable2(DbBase db, string id)
        {
            throw new NotImplementedException();
        }

        public bool existsCy(DbBase db, string tmp)
        {
            throw new NotImplementedException();
        }

        public void insertOutsetStyle(DbBase db, string tmp, string outsetId)
        {
            throw new NotImplementedException();
        }

        public void insertOutsetSub(DbBase db, string tmp, string outsetId)
        {
            throw new NotImplementedException();
        }

        public void insertOutsetBox(DbBase db, string outsetId, string sellId)
        {
            throw new NotImplementedException();
        }

        public DbArray getcyboxList(DbBase db, string sellId)
        {
            throw new NotImplementedException();
        }

        public void addBox(DbBase db, object box)
        {
            throw new NotImplementedException();
        }

        public void insertBoxsub(DbBase db, string srcBoxId, string newBoxId)
        {
            throw new NotImplementedException();
        }

        public void BoxSubClear(DbBase db, string id)
        {
            throw new NotImplementedException();
        }

        public DbObject getItem2(DbBase db, string formId)
        {
            throw new NotImplementedException();
        }

        public DbObject getOutindentcy(DbBase db, string formId)
        {
            throw new NotImplementedException();
        }
    }
}
