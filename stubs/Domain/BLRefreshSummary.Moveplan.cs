// Stand-in for the platform: header totals of transfer notices (u_moveplan).
using System;
using Cloud.Public;

namespace Cloud.Public.BusinessLogic.domain
{
    public partial class BLRefreshSummary
    {
        public void RefreshMoveplan(DbBase db, string id) { throw new NotImplementedException(); }
    }
}
