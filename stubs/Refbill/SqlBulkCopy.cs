// Stand-in for the platform: SQL Server bulk copy, here copying a DataTable into a PostgreSQL table.
using System;
using System.Data;

namespace System.Data.SqlClient
{
    public class SqlBulkCopy : IDisposable
    {
        public SqlBulkCopy(string connectionString) { throw new NotImplementedException(); }
        public int BatchSize { get; set; }
        public string DestinationTableName { get; set; }
        public void WriteToServer(DataTable table) { throw new NotImplementedException(); }
        public void Dispose() { }
    }
}
