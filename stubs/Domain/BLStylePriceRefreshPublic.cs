// Stand-in for the platform: line prices of a bill refreshed from the styles' prices.
using System;
using Cloud.Public;

namespace Cloud.Public.BusinessLogic.system
{
    public class BLStylePriceRefreshPublic
    {
        public BLStylePriceRefreshPublic(CloudParamEntity param)
        {
        }

        public void RefreshPricePublic(DbBase db, string id, int formType) { throw new NotImplementedException(); }
    }
}
