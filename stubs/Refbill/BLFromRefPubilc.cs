// Stand-in for the platform: bills built from a transfer notice.
using System;
using Cloud.Public;

namespace Cloud.Public.BusinessLogic.refbill
{
    public class BLFromRefPubilc
    {
        public void MoveRefMovePlan(DbBase db, string id, string planId, BaseBusiness self) { throw new NotImplementedException(); }
        public void MoveSellRefMovePlan(DbBase db, string id, string planId, BaseBusiness self) { throw new NotImplementedException(); }
    }
}
