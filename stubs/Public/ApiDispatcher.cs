// Stand-in for the platform: finds an [ApiAttr] method by API name, runs it and returns the result.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cloud.Public.Exceptions;
using Cloud.Public;
using Newtonsoft.Json.Linq;

namespace Cloud.Public.BusinessLogic
{
    public static class ApiDispatcher
    {
        private static readonly Dictionary<string, MethodInfo> apis = new Dictionary<string, MethodInfo>();

        public static string UserId { get; set; } = "1";
        public static string UserName { get; set; } = "admin";

        /// <summary>
        /// 登记程序集中所有业务类的 API 方法。
        /// </summary>
        public static void Register(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes().Where(t => typeof(BaseBusiness).IsAssignableFrom(t)))
            {
                foreach (MethodInfo method in type.GetMethods())
                {
                    var attr = method.GetCustomAttribute<ApiAttrAttribute>();
                    if (attr != null && attr.ApiName != null) apis[attr.ApiName] = method;
                }
            }
        }

        public static CloudDataEntity Invoke(string api, string json, int menuId = 0)
        {
            return Invoke(api, CloudParamEntity.FromJson(json), menuId);
        }

        public static CloudDataEntity Invoke(string api, CloudParamEntity param, int menuId = 0)
        {
            MethodInfo method;
            if (!apis.TryGetValue(api, out method))
            {
                return new CloudDataEntity { Code = 404, MessageInfo = string.Format("接口[{0}]不存在！", api) };
            }
            return Call(method, param, menuId);
        }

        /// <summary>
        /// 报表：先取 API 的报表定义，再调用定义中 report_query 所指的同类方法取数据。
        /// </summary>
        public static CloudDataEntity InvokeReport(string api, string json, int menuId = 0)
        {
            CloudDataEntity define = Invoke(api, json, menuId);
            if (define.Code != 0) return define;
            string query = (string)JObject.Parse((string)define.Data)["report_query"];
            MethodInfo method = apis[api].DeclaringType.GetMethod(query);
            return Call(method, CloudParamEntity.FromJson(json), menuId);
        }

        private static CloudDataEntity Call(MethodInfo method, CloudParamEntity param, int menuId)
        {
            var business = (BaseBusiness)Activator.CreateInstance(method.DeclaringType);
            business.Params = param;
            business.MenuId = menuId;
            business.UserId = UserId;
            business.UserName = UserName;
            try
            {
                return method.Invoke(business, null) as CloudDataEntity ?? new CloudDataEntity();
            }
            catch (TargetInvocationException ex)
            {
                Exception inner = ex.InnerException;
                var cloud = inner as CloudException;
                return new CloudDataEntity { Code = cloud != null ? cloud.Code : 500, MessageInfo = inner.Message };
            }
        }
    }
}
