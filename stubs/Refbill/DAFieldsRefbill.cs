// Stand-in for the platform: field lists of the reference screens.
using System;
using System.Collections.Generic;
using Cloud.Public;

namespace Cloud.Public.DataAccess.fields
{
    public class DAFieldsRefbill
    {
        public List<CloudFieldEntity> GetMoveFromMovePlan() { throw new NotImplementedException(); }
        public List<CloudFieldEntity> GetMSellFromMovePlan() { throw new NotImplementedException(); }
    }

    public class DAMemTableFields
    {
        public object GetRefMoveFromMovePlanFields() { throw new NotImplementedException(); }
        public object GetRefMSellFromMovePlanFields() { throw new NotImplementedException(); }
    }
}
