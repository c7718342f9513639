// Stand-in for the platform: settings, system parameters, form types, bill numbering and string helpers.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Cloud.Public
{
    /// <summary>
    /// 设置：环境变量优先，其次为程序目录下的 settings.json。
    /// </summary>
    public static class ConfigHelper
    {
        public static string GetValue(string key)
        {
            string value = Environment.GetEnvironmentVariable(key);
            if (!string.IsNullOrEmpty(value)) return value;
            string file = Path.Combine(AppContext.BaseDirectory, "settings.json");
            if (!File.Exists(file)) return null;
            return (string)JObject.Parse(File.ReadAllText(file))[key];
        }
    }

    public static class sfStringHelper
    {
        /// <summary>
        /// 以分隔符连接各行的字段值，如 a','b（不含外层引号）。
        /// </summary>
        public static string GetArrayJoinStr(DbArray array, string field, string separator)
        {
            return string.Join(separator, array.Select(o => (o.GetString(field) ?? "").Replace("'", "''")));
        }
    }

    /// <summary>
    /// 单据类型，即单据编号规则 s_formbill 的 form_type。
    /// </summary>
    public enum EnumFormType
    {
        u_moveplan = 1016,
        u_msellplan = 1017,
        移仓发货通知单 = 1018,
        仓店调拨收货单 = 1019,
        FormType_Msell = 1020,
        FormType_GetMoveSell = 1021,
        Outindentset2 = 1030
    }
}

namespace Cloud.Public.DataAccess
{
    /// <summary>
    /// 系统参数（表 s_sysparams）；没有的参数为关闭。
    /// </summary>
    public static class SystemParamsHelper
    {
        public static DbObject GetParams()
        {
            var result = new DbObject();
            using (var db = new DbBase(ConfigHelper.GetValue("DbBase")))
            {
                foreach (DbObject row in db.QueryArray("select code, value from s_sysparams"))
                {
                    result[row.GetString("code")] = row.GetValue("value");
                }
            }
            return result;
        }
    }
}

namespace Cloud.Public.DataAccess.system
{
    /// <summary>
    /// 单据编号：前缀 + 日期 + 当日流水号。
    /// </summary>
    public class DASystemFormBill
    {
        public string GetID(DbBase db, EnumFormType formType, string userId, string id)
        {
            DbObject row = db.QueryObject(@"update s_formbill
set seq = case when cur_date = current_date then seq + 1 else 1 end, cur_date = current_date
where form_type = @form_type
returning prefix, seq", new { form_type = (int)formType });
            if (row.IsEmpty()) return null;
            return string.Format("{0}{1:yyyyMMdd}{2:0000}", row.GetString("prefix"), DateTime.Now, row.GetInt32("seq"));
        }
    }
}
