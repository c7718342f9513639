// Stand-in for the platform: checks before a transfer notice is posted.
using System;
using Cloud.Public;
using Cloud.Public.Domain.business;

namespace Cloud.Public.BusinessLogic.form
{
    public class BLFormCheckCommon
    {
        public BLFormCheckCommon(CloudParamEntity param)
        {
        }

        public void CheckLockzmDate(DbBase db, string depotId, DateTime date) { throw new NotImplementedException(); }
        public FormCheckCommon GetMovePlan(DbBase db, string id) { throw new NotImplementedException(); }
        public FormCheckCommon GetMsellPlan(DbBase db, string id) { throw new NotImplementedException(); }
    }
}

namespace Cloud.Public.Domain.business
{
    public class FormCheckCommon
    {
        public int tag { get; set; }
        public string tagMsg { get; set; }
    }
}
