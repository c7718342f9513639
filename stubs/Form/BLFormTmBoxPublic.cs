// Stand-in for the platform: barcode boxes of a bill.
using System;
using Cloud.Public;

namespace Cloud.Public.BusinessLogic.form
{
    public class BLFormTmBoxPublic
    {
        /// <summary>
        /// 删除单据的条码箱及箱明细。
        /// </summary>
        public void Del(DbBase db, string id)
        {
            BatchDel(db, id);
        }

        /// <summary>
        /// ids 为 a','b 形式的单据 id 列表。
        /// </summary>
        public void BatchDel(DbBase db, string ids)
        {
            db.Execute(@"delete from u_tmboxsub where box_id in (select id from u_tmbox where cz_id = any(@ids));
delete from u_tmbox where cz_id = any(@ids);", new { ids = ids.Split(new[] { "','" }, StringSplitOptions.None) });
        }
    }
}
