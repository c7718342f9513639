// Stand-in for the platform: header totals of outgoing difference bills (u_outindentset).
using System;
using Cloud.Public;

namespace Cloud.Public.BusinessLogic.domain
{
    public partial class BLRefreshSummary
    {
        public void RefreshOutindentset(DbBase db, string id) { throw new NotImplementedException(); }
    }
}
