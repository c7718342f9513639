// Stand-in for the platform: depot lock check.
using System;
using Cloud.Public;

namespace Cloud.Public.DataAccess.form
{
    public class BLFormCheckDomain
    {
        public bool CheckDepotLock(DbBase db, string depotId, DateTime date) { throw new NotImplementedException(); }
    }
}
