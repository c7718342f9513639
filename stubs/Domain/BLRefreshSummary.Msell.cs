// Stand-in for the platform: header totals of cross-region bills (u_msell).
using System;
using Cloud.Public;

namespace Cloud.Public.BusinessLogic.domain
{
    public partial class BLRefreshSummary
    {
        public void RefreshMsell(DbBase db, string code) { throw new NotImplementedException(); }
    }
}
