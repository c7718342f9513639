// Stand-in for the platform: RabbitMQ producer and batch log.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cloud.Public;
using Newtonsoft.Json.Linq;
using Npgsql;
using RabbitMQ.Client;

namespace Cloud.Public.BusinessLogic.RabbitMQ
{
    public enum EnumProducterType
    {
        moveplan = 1
    }

    /// <summary>
    /// 消息发往设置 RabbitMQ 所指的服务器（guest/guest），每种消息一个队列，队列名带业务库名，
    /// 使各库（如各次测试）的消息互不相混；24 小时无人使用的队列由服务器删除。
    /// </summary>
    public static class ProducterHelper
    {
        private static readonly Dictionary<EnumProducterType, string> apis = new Dictionary<EnumProducterType, string>
        {
            { EnumProducterType.moveplan, "business.rabbitMQ.moveplansure.do" }
        };

        private static IConnection Connect()
        {
            return new ConnectionFactory { HostName = ConfigHelper.GetValue("RabbitMQ") ?? "localhost" }.CreateConnection();
        }

        private static string Queue(IModel channel, EnumProducterType type)
        {
            string name = string.Format("transfer.{0}.{1}", type, new NpgsqlConnectionStringBuilder(ConfigHelper.GetValue("DbBase")).Database);
            channel.QueueDeclare(name, true, false, false, new Dictionary<string, object> { { "x-expires", 86400000 } });
            return name;
        }

        /// <summary>
        /// 投递一条消息：参数 param，单据 billId（消费时作为参数 ids）。
        /// </summary>
        public static void SendRabbitMQ(CloudParamEntity param, EnumProducterType type, string billId, object data, string idKey)
        {
            string body = JsonHelper.ModelToJson(new
            {
                bill_id = billId,
                @params = param.Items.Select(i => new { key = i.Key, value = i.Value })
            });
            using (IConnection conn = Connect())
            using (IModel channel = conn.CreateModel())
            {
                IBasicProperties props = channel.CreateBasicProperties();
                props.Persistent = true;
                channel.BasicPublish("", Queue(channel, type), props, Encoding.UTF8.GetBytes(body));
            }
        }

        /// <summary>
        /// 取出队列中的全部消息并逐条调用对应的 API，返回处理的条数。
        /// </summary>
        public static int Consume()
        {
            int count = 0;
            using (IConnection conn = Connect())
            using (IModel channel = conn.CreateModel())
            {
                foreach (var api in apis)
                {
                    string queue = Queue(channel, api.Key);
                    BasicGetResult message;
                    while ((message = channel.BasicGet(queue, false)) != null)
                    {
                        JObject body = JObject.Parse(Encoding.UTF8.GetString(message.Body.ToArray()));
                        var param = new CloudParamEntity();
                        foreach (JObject item in body["params"])
                        {
                            param.Set((string)item["key"], (string)item["value"], CloudDataType.String);
                        }
                        param.Set("ids", (string)body["bill_id"], CloudDataType.String);
                        ApiDispatcher.Invoke(api.Value, param);
                        channel.BasicAck(message.DeliveryTag, false);
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// 写一行批量操作日志（独立连接，不随调用方事务回滚）；updateid 取自 data：
        /// 明细行的 code（通知单 id）或对象的 updateid。
        /// </summary>
        public static void BatchBillOpeLogger(string typename, string billId, string userId, string msg, int states, string s1, string s2, string s3, object data)
        {
            object updateid = data is DbArray rows ? rows.FirstOrDefault()?.GetValue("code")
                : data == null ? null : DbBase.ToArgs(data).GetValueOrDefault("updateid");
            using (var db = new DbBase(ConfigHelper.GetValue("DbBase")))
            {
                db.Insert("u_batchbill_log", new
                {
                    bill_id = billId,
                    typename,
                    updateid = updateid?.ToString(),
                    msg,
                    states,
                    cr_user = userId,
                    data = JsonHelper.ModelToJson(data)
                });
            }
        }
    }
}

namespace Cloud.Public.BusinessLogic.tools
{
    /// <summary>
    /// 在同一平台内调用另一个 API：调用方的参数加上 AddItem 的参数，同一菜单。
    /// </summary>
    public class PostHelper
    {
        private readonly List<CloudParameter> items = new List<CloudParameter>();

        public void AddItem(string key, string value)
        {
            items.Add(new CloudParameter(key, value, CloudDataType.String));
        }

        /// <summary>
        /// 返回被调用 API 的结果；调用失败不抛出（调用方的事务此时已提交）。
        /// </summary>
        public CloudDataEntity Invoke(BaseBusiness self, string api)
        {
            var param = new CloudParamEntity();
            foreach (CloudParameter p in self.Params.Items.Concat(items))
            {
                param.Set(p.Key, p.Value, p.DataType);
            }
            return ApiDispatcher.Invoke(api, param, self.MenuId);
        }
    }
}
