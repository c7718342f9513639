// Stand-in for the platform: SQL Server bulk copy, here copying a DataTable into a PostgreSQL table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Cloud.Public;

namespace System.Data.SqlClient
{
    /// <summary>
    /// 把 DataTable 按列名写入 DestinationTableName 表（PostgreSQL），每批 BatchSize 行一条 insert。
    /// </summary>
    public class SqlBulkCopy : IDisposable
    {
        private readonly string connectionString;

        public SqlBulkCopy(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public int BatchSize { get; set; }
        public string DestinationTableName { get; set; }

        /// <summary>
        /// Columns are matched by name, not by ordinal as SqlBulkCopy does without ColumnMappings,
        /// and all batches share one transaction.
        /// </summary>
        public void WriteToServer(DataTable table)
        {
            string columns = string.Join(",", table.Columns.Cast<DataColumn>().Select(c => "\"" + c.ColumnName.Replace("\"", "\"\"") + "\""));
            // Zero means 100-row batches here; SqlBulkCopy sends all rows as one batch.
            int size = BatchSize > 0 ? BatchSize : 100;
            using (var db = new DbBase(connectionString))
            {
                db.BeginTransaction();
                for (int start = 0; start < table.Rows.Count; start += size)
                {
                    var args = new Dictionary<string, object>();
                    var rows = new List<string>();
                    for (int r = start; r < Math.Min(start + size, table.Rows.Count); r++)
                    {
                        var names = new List<string>();
                        for (int c = 0; c < table.Columns.Count; c++)
                        {
                            string name = "p" + r + "_" + c;
                            object value = table.Rows[r][c];
                            args[name] = value is DBNull ? null : Convert.ToString(value, Globalization.CultureInfo.InvariantCulture);
                            names.Add("@" + name);
                        }
                        rows.Add("(" + string.Join(",", names) + ")");
                    }
                    db.Execute(string.Format("insert into {0}({1}) values {2}", DestinationTableName, columns, string.Join(",", rows)), args);
                }
                db.Commit();
            }
        }

        public void Dispose()
        {
        }
    }
}
