// Stand-in for the platform: the scheduled-task queue (s_queue).
using System;
using Cloud.Public;

namespace Cloud.Public.BusinessLogic.refbill
{
    public class ScheduleTransHelper
    {
        public ScheduleTransHelper(DbBase db, CloudParamEntity param)
        {
        }

        public void Add_s_queue(int taskId, string title, DbObject param) { throw new NotImplementedException(); }

        /// <summary>
        /// 运行待处理的队列任务，返回运行的条数。
        /// </summary>
        public static int RunPending() { throw new NotImplementedException(); }
    }
}
