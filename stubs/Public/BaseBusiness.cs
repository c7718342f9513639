// Stand-in for the platform: the request context every business class runs in.
using System;
using System.Collections.Generic;
using Cloud.Public.Common;
using Cloud.Public.DataAccess;
using Cloud.Public.Domain;
using Cloud.Public.Entity;
using Cloud.Public.Exceptions;

namespace Cloud.Public
{
    public class BaseBusiness
    {
        public BaseBusiness self
        {
            get { return this; }
        }

        public CloudParamEntity Params { get; internal set; } = new CloudParamEntity();

        public List<CloudParameter> Items
        {
            get { return Params.Items; }
        }

        public int MenuId { get; internal set; }
        public string UserId { get; internal set; }
        public string UserName { get; internal set; }

        public DateTime GetDate
        {
            get { return DateTime.Now; }
        }

        public string NewId
        {
            get { return Guid.NewGuid().ToString("N"); }
        }

        /// <summary>
        /// 请求参数；不存在时返回值为 null 的参数。
        /// </summary>
        public CloudParameter Get(string key)
        {
            return Params.Find(key) ?? new CloudParameter(key, null, CloudDataType.String);
        }

        public DbObject GetDbObject
        {
            get
            {
                var item = new DbObject();
                foreach (CloudParameter p in Params.Items)
                {
                    if (!item.ContainsKey(p.Key)) item[p.Key] = p.Value;
                }
                return item;
            }
        }

        public DbArray GetDbArray
        {
            get { return JsonHelper.JsonToDbArray(Get("data").Value); }
        }

        public MenuPower GetMenuPower
        {
            get
            {
                string json = Get("user_menu_power").Value;
                return string.IsNullOrWhiteSpace(json) ? new MenuPower() : JsonHelper.JsonToModel<MenuPower>(json);
            }
        }

        public DbObject SystemParams
        {
            get { return SystemParamsHelper.GetParams(); }
        }

        public DbBase GetDbBase()
        {
            return new DbBase(ConfigHelper.GetValue("DbBase"));
        }

        public DbFactory GetDbTemp()
        {
            return new DbFactory(ConfigHelper.GetValue("DbTemp"));
        }

        public void CheckStringParams(string caption, string value, bool required, int code)
        {
            if (required && string.IsNullOrWhiteSpace(value))
            {
                throw new CloudException(code, string.Format("{0}不能为空！", caption));
            }
        }

        public void CheckStringParams(string caption, string value, bool required, EnumErrorCode code)
        {
            CheckStringParams(caption, value, required, (int)code);
        }

        public void CheckIntParams(string caption, int value, bool required, int code)
        {
            if (required && value < 0)
            {
                throw new CloudException(code, string.Format("{0}无效！", caption));
            }
        }

        public void CheckIntParams(string caption, int value, bool required, EnumErrorCode code)
        {
            CheckIntParams(caption, value, required, (int)code);
        }

        public void ShowRaiseMessage(string message)
        {
            throw new ResultException(message);
        }

        public void ThrowException(string message)
        {
            throw new ResultException(message);
        }

        public void TableInsert(DbBase db, string table, object row)
        {
            db.Insert(table, row);
        }

        public void TableUpdate(DbBase db, string table, object set, object where)
        {
            db.Update(table, set, where);
        }
    }
}
