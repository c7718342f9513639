// Stand-in for the platform: RabbitMQ producer and batch log.
using System;
using Cloud.Public;

namespace Cloud.Public.BusinessLogic.RabbitMQ
{
    public enum EnumProducterType
    {
        moveplan = 1
    }

    public static class ProducterHelper
    {
        public static void SendRabbitMQ(CloudParamEntity param, EnumProducterType type, string billId, object data, string idKey) { throw new NotImplementedException(); }
        /// <summary>
        /// 取出队列中的全部消息并逐条调用对应的 API，返回处理的条数。
        /// </summary>
        public static int Consume() { throw new NotImplementedException(); }
        public static void BatchBillOpeLogger(string typename, string billId, string userId, string msg, int states, string s1, string s2, string s3, object data) { throw new NotImplementedException(); }
    }
}

namespace Cloud.Public.BusinessLogic.tools
{
    public class PostHelper
    {
        public void AddItem(string key, string value) { throw new NotImplementedException(); }
        public void Invoke(BaseBusiness self, string api) { throw new NotImplementedException(); }
    }
}
