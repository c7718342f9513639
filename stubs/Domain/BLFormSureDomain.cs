// Stand-in for the platform: receiving steps of transfer bills (u_move).
using System;
using Cloud.Public;

namespace Cloud.Domain.BusinessLogic.business
{
    public partial class BLFormSureDomain
    {
        private readonly DbBase db;

        public BLFormSureDomain(CloudParamEntity param, DbBase db)
        {
            this.db = db;
        }

        public void ChkSureMoveGet(EnumFormSureType type, string id, DateTime date, string comment) { throw new NotImplementedException(); }
    }
}
