// Stand-in for the platform: barcode boxes of a bill.
using System;
using Cloud.Public;

namespace Cloud.Public.BusinessLogic.form
{
    public class BLFormTmBoxPublic
    {
        public void Del(DbBase db, string id) { throw new NotImplementedException(); }
        public void BatchDel(DbBase db, string ids) { throw new NotImplementedException(); }
    }
}
