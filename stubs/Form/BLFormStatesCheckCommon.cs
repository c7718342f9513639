// Stand-in for the platform: bill and lock-date check before a state change.
using System;
using Cloud.Public;

namespace Cloud.Public.BusinessLogic.form
{
    public class BLFormStatesCheckCommon
    {
        public BLFormStatesCheckCommon(CloudParamEntity param)
        {
        }

        public void CheckForm(DbBase db, EnumFormType formType, DbObject form) { throw new NotImplementedException(); }
    }
}
