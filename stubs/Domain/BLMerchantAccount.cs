// Stand-in for the platform: merchant account balances.
using System;
using Cloud.Public;

namespace Cloud.Public.DataAccess.business
{
    public class BLMerchantAccount
    {
        public void CalcMerchantAccount(DbBase db, string merchantId) { throw new NotImplementedException(); }
    }
}
