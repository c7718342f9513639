// Stand-in for the platform: posting service of transfer bills (u_move).
using System;
using Cloud.Public;

namespace Cloud.DataService.BusinessLogic
{
    public class DSMove
    {
        public DSMove(CloudParamEntity param)
        {
        }

        public void ChkSure(DbBase db, string id, DateTime date, string comment) { throw new NotImplementedException(); }
        public void Sure(DbBase db, string id, DateTime date, string comment) { throw new NotImplementedException(); }
        public void UnChksure(DbBase db, string id) { throw new NotImplementedException(); }
        public void Unsure(DbBase db, string id) { throw new NotImplementedException(); }
        public void GetSure(DbBase db, string id, DateTime date, string comment) { throw new NotImplementedException(); }
    }
}
