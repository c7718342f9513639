// Stand-in for the platform: the scheduled-task queue (s_queue).
using System;
using Cloud.Public;

namespace Cloud.Public.BusinessLogic.refbill
{
    /// <summary>
    /// 后台任务队列：任务号对应的 API 见表 s_queue_task。
    /// </summary>
    public class ScheduleTransHelper
    {
        private readonly DbBase db;

        public ScheduleTransHelper(DbBase db, CloudParamEntity param)
        {
            this.db = db;
        }

        public void Add_s_queue(int taskId, string title, DbObject param)
        {
            db.Execute("insert into s_queue(id, task_id, title, params) values(@id, @task_id, @title, @params)",
                new { id = Guid.NewGuid().ToString("N"), task_id = taskId, title, @params = JsonHelper.ModelToJson(param) });
        }

        /// <summary>
        /// 运行待处理的队列任务，返回运行的条数。
        /// </summary>
        public static int RunPending()
        {
            int count = 0;
            using (var db = new DbBase(ConfigHelper.GetValue("DbBase")))
            {
                foreach (DbObject task in db.QueryArray(@"select q.id, q.params, t.api from s_queue q
left join s_queue_task t on t.task_id = q.task_id where q.states = 0 order by q.cr_date, q.id"))
                {
                    CloudDataEntity result = task.GetString("api") == null
                        ? new CloudDataEntity { Code = 404, MessageInfo = "任务不存在！" }
                        : ApiDispatcher.Invoke(task.GetString("api"), task.GetString("params"));
                    db.Execute("update s_queue set states=@states, run_date=now(), result=@result where id=@id",
                        new { id = task.GetString("id"), states = result.Code == 0 ? 1 : -1, result = result.MessageInfo });
                    count++;
                }
            }
            return count;
        }
    }
}
