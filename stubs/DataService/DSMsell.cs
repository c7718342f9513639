// Stand-in for the platform: posting service of cross-region bills (u_msell).
using System;
using Cloud.Public;

namespace Cloud.DataService
{
    public class DSMsell
    {
        public DSMsell(CloudParamEntity param)
        {
        }

        public void ChkSure(DbBase db, string id, DateTime date, string comment) { throw new NotImplementedException(); }
        public void Sure(DbBase db, string id, DateTime date, string comment) { throw new NotImplementedException(); }
        public void UnChksure(DbBase db, string id) { throw new NotImplementedException(); }
        public void UnSure(DbBase db, string id) { throw new NotImplementedException(); }
    }
}
