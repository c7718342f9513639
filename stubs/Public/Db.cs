// Stand-in for the platform: database access (DbBase, DbFactory, DbObject, DbArray, DbPageTable) on Npgsql.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Npgsql;
using NpgsqlTypes;

namespace Cloud.Public
{
    /// <summary>
    /// 业务数据库连接，带一个可选事务；Dispose 时回滚未提交的事务。
    /// </summary>
    public class DbBase : IDisposable
    {
        private readonly NpgsqlConnection conn;
        private NpgsqlTransaction tran;

        public DbBase(string connectionString)
        {
            conn = new NpgsqlConnection(connectionString);
            conn.Open();
        }

        public void BeginTransaction()
        {
            tran = conn.BeginTransaction();
        }

        public void Commit()
        {
            tran.Commit();
            tran = null;
        }

        public void Dispose()
        {
            if (tran != null)
            {
                tran.Rollback();
                tran = null;
            }
            conn.Dispose();
        }

        /// <summary>
        /// 匿名对象或 DbObject 的属性转为参数表。
        /// </summary>
        public static Dictionary<string, object> ToArgs(object args)
        {
            var dict = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (args == null) return dict;
            if (args is IDictionary<string, object> map)
            {
                foreach (var kv in map) dict[kv.Key] = kv.Value;
                return dict;
            }
            foreach (var prop in args.GetType().GetProperties())
            {
                dict[prop.Name] = prop.GetValue(args);
            }
            return dict;
        }

        private NpgsqlCommand Command(string sql, object args)
        {
            var cmd = new NpgsqlCommand(sql, conn, tran);
            foreach (var kv in ToArgs(args))
            {
                object value = kv.Value ?? DBNull.Value;
                var p = new NpgsqlParameter(kv.Key, value);
                if (value is string || value is DBNull)
                {
                    p.NpgsqlDbType = NpgsqlDbType.Unknown;
                }
                cmd.Parameters.Add(p);
            }
            return cmd;
        }

        public int Execute(string sql, object args = null)
        {
            using (var cmd = Command(sql, args))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public object ExecuteScalar(string sql, object args = null)
        {
            using (var cmd = Command(sql, args))
            {
                object value = cmd.ExecuteScalar();
                return value is DBNull ? null : value;
            }
        }

        public DataTable Query(string sql, object args = null)
        {
            var table = new DataTable();
            using (var cmd = Command(sql, args))
            using (var reader = cmd.ExecuteReader())
            {
                do
                {
                    if (reader.FieldCount == 0) continue;
                    table = new DataTable();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        string name = reader.GetName(i);
                        while (table.Columns.Contains(name)) name += "1";
                        table.Columns.Add(name, reader.GetFieldType(i));
                    }
                    while (reader.Read())
                    {
                        var values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        table.Rows.Add(values);
                    }
                } while (reader.NextResult());
            }
            return table;
        }

        public DbArray QueryArray(string sql, object args = null)
        {
            return DbArray.From(Query(sql, args));
        }

        /// <summary>
        /// 第一行；无记录时返回空 DbObject。
        /// </summary>
        public DbObject QueryObject(string sql, object args = null)
        {
            DbArray rows = QueryArray(sql, args);
            return rows.Count > 0 ? rows[0] : new DbObject();
        }

        public void Insert(string table, object row)
        {
            var args = ToArgs(row);
            Execute(string.Format("insert into {0}({1}) values({2})", table,
                string.Join(",", args.Keys), string.Join(",", args.Keys.Select(k => "@" + k))), args);
        }

        public void Update(string table, object set, object where)
        {
            var values = ToArgs(set);
            var keys = ToArgs(where);
            var args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var kv in values) args["s_" + kv.Key] = kv.Value;
            foreach (var kv in keys) args["w_" + kv.Key] = kv.Value;
            Execute(string.Format("update {0} set {1} where {2}", table,
                string.Join(",", values.Keys.Select(k => k + "=@s_" + k)),
                string.Join(" and ", keys.Keys.Select(k => k + "=@w_" + k))), args);
        }

        /// <summary>
        /// 分页查询：RecordCount 为总数，Data 为 PageIndex 页（从 1 起）。
        /// </summary>
        public DbPageTable QueryPage(DbPageTable page, string sql, string orderBy, object args)
        {
            var values = ToArgs(args);
            page.RecordCount = Convert.ToInt32(ExecuteScalar("select count(*) from (" + sql + ") pg", values));
            values["page_size"] = page.PageSize;
            values["page_offset"] = (Math.Max(page.PageIndex, 1) - 1) * page.PageSize;
            page.Data = Query(sql + " order by " + orderBy + " limit @page_size offset @page_offset", values);
            return page;
        }
    }

    /// <summary>
    /// 临时库连接。
    /// </summary>
    public class DbFactory : DbBase
    {
        public DbFactory(string connectionString) : base(connectionString)
        {
        }
    }

    public static class DataTableExtensions
    {
        public static string AsJson(this DataTable table)
        {
            return JsonHelper.ModelToJson(table);
        }
    }

    /// <summary>
    /// 一行数据，键不区分大小写。
    /// </summary>
    public class DbObject : Dictionary<string, object>
    {
        public DbObject() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public DbObject(string key, object value) : this()
        {
            Add(key, value);
        }

        public bool IsEmpty()
        {
            return Count == 0;
        }

        public object GetValue(string key)
        {
            object value;
            if (!TryGetValue(key, out value) || value is DBNull) return null;
            return value;
        }

        public string GetString(string key)
        {
            object value = GetValue(key);
            if (value == null) return null;
            if (value is DateTime time) return time.ToString("yyyy-MM-dd HH:mm:ss");
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public decimal GetDecimal(string key)
        {
            object value = GetValue(key);
            if (value == null || (value is string s && s.Trim() == "")) return 0;
            if (value is bool b) return b ? 1 : 0;
            return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
        }

        public int GetInt32(string key)
        {
            return (int)GetDecimal(key);
        }

        public bool GetBoolean(string key)
        {
            object value = GetValue(key);
            if (value == null) return false;
            if (value is bool b) return b;
            string text = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
            decimal number;
            if (decimal.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out number)) return number != 0;
            return text.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public DateTime GetDateTime(string key)
        {
            object value = GetValue(key);
            if (value == null) return DateTime.MinValue;
            if (value is DateTime time) return time;
            if (value is DateOnly day) return day.ToDateTime(TimeOnly.MinValue);
            return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
        }
    }

    public class DbArray : List<DbObject>
    {
        public static DbArray From(DataTable table)
        {
            var array = new DbArray();
            foreach (DataRow row in table.Rows)
            {
                var item = new DbObject();
                foreach (DataColumn col in table.Columns) item[col.ColumnName] = row[col];
                array.Add(item);
            }
            return array;
        }
    }

    /// <summary>
    /// 分页结果。MainTempTable 为本页单据的临时表（id, crdate, code）。
    /// </summary>
    public class DbPageTable
    {
        public int PageIndex { get; set; }
        public int PageSize { get; set; } = 20;
        public int RecordCount { get; set; }
        public DataTable Data { get; set; } = new DataTable();
        public string MainTempTable { get; set; }

        public string ToJson()
        {
            return JsonHelper.ModelToJson(Data);
        }
    }
}
