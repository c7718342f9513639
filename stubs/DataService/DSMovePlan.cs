// Stand-in for the platform: posting service of transfer notices (u_moveplan).
using System;
using Cloud.Public;

namespace Cloud.DataService.BusinessLogic
{
    public class DSMovePlan
    {
        public DSMovePlan(CloudParamEntity param)
        {
        }

        public void ChkSure(DbBase db, string id, DateTime date, string comment) { throw new NotImplementedException(); }
        public void Sure(DbBase db, string id, DateTime date, string comment) { throw new NotImplementedException(); }
        public void UnChksure(DbBase db, string id) { throw new NotImplementedException(); }
        public void Unsure(DbBase db, string id) { throw new NotImplementedException(); }
        public void Del(DbBase db, string id) { throw new NotImplementedException(); }
        public void OvSureMove(DbBase db, string planId) { throw new NotImplementedException(); }
        public void OvSureMsell(DbBase db, string planId) { throw new NotImplementedException(); }
    }
}
