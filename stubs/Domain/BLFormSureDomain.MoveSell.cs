// Stand-in for the platform: receiving steps of cross-region bills (u_msell).
using System;
using Cloud.Public;

namespace Cloud.Domain.BusinessLogic.business
{
    public partial class BLFormSureDomain
    {
        public void ChkSureMoveSellGet(EnumFormSureType type, string id, DateTime date, string comment) { throw new NotImplementedException(); }
    }
}
