/*
 * Builds one throwaway PostgreSQL database for the whole test run and gives tests a base class
 * that drives the business APIs through the platform dispatcher. The fixture constructor creates
 * the database, points the DbBase and DbTemp settings at it, registers the business-logic assembly
 * with the dispatcher, loads the schema and seeds master data. Dispose drops the database again.
 * Tests join the "db" collection through ApiTest, so they all share this single fixture. The
 * parameters they change live in the shared s_sysparams table, and the assembly attribute runs
 * every test serially.
 */
using System;
using System.IO;
using BRARINO.Move.BusinessLogic;
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Newtonsoft.Json;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Transfer.Tests
{
    /// <summary>
    /// A fresh database with src/schema.sql and a little base data, for the whole test run.
    /// </summary>
    public class DbFixture : IDisposable
    {
        /// <summary>
        /// Connects to the server's default database, because the test database does not exist yet.
        /// TEST_PG, when set, replaces the local default.
        /// </summary>
        private static readonly string admin = Environment.GetEnvironmentVariable("TEST_PG")
            ?? "Host=localhost;Username=transfer;Password=transfer;Database=postgres";
        /// <summary>
        /// The first 12 hex digits of a new GUID keep the name unique across runs, and the name
        /// holds only lowercase letters, digits and underscores.
        /// </summary>
        private readonly string name = "transfer_test_" + Guid.NewGuid().ToString("N").Substring(0, 12);

        public DbFixture()
        {
            using (var conn = new NpgsqlConnection(admin))
            {
                conn.Open();
                new NpgsqlCommand("create database " + name, conn).ExecuteNonQuery();
            }
            // SearchPath dbo makes unqualified table names in the schema and in the tests resolve
            // to the dbo schema.
            string db = new NpgsqlConnectionStringBuilder(admin) { Database = name, SearchPath = "dbo" }.ConnectionString;
            // Both settings get the same connection string, so they point at the same test
            // database.
            Environment.SetEnvironmentVariable("DbBase", db);
            Environment.SetEnvironmentVariable("DbTemp", db);
            // xUnit builds the fixture before the first test of the collection, so the dispatcher
            // knows the APIs before any test invokes them.
            ApiDispatcher.Register(typeof(BLMove).Assembly);
            using (var conn = new DbBase(db))
            {
                conn.Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
                // Seed data: merchants M1 and M2, depots D1 and D2 under M1 and D3 under M2, and
                // one style S1 with one color and sizes M and L. These give SKUs K1 (size M) and
                // K2 (size L), which the tests build on.
                conn.Execute(@"insert into b_merchant(id, merchantid, s_name, parentid) values
    ('M1', 'M1', '总部', 'M1'), ('M2', 'M2', '分公司', 'M2');
insert into b_depot(id, depotid, s_name, merchant_id) values
    ('D1', 'CK01', '总仓', 'M1'), ('D2', 'MD01', '一号店', 'M1'), ('D3', 'MD02', '分公司店', 'M2');
insert into b_style(id, styleid, style_name, style_help, st_type, st_pitch, st_xl, st_weight, x_price, s_price, j_cost)
    values ('S1', 'ST001', '衬衫', 'CS', '上衣', '基本款', '衬衫', 200, 100, 80, 50);
insert into b_color(id, colorid, color_name) values ('C1', '01', '白色');
insert into b_size(id, sizeid, size_order) values ('Z1', 'M', 1), ('Z2', 'L', 2);
insert into b_clothing(id, style_id, color_id, size_id, sku_code) values
    ('K1', 'S1', 'C1', 'Z1', 'ST00101M'), ('K2', 'S1', 'C1', 'Z2', 'ST00101L');");
            }
        }

        public void Dispose()
        {
            // Pooled connections to the test database stay open after the tests, so clearing the
            // pools closes them before the drop.
            NpgsqlConnection.ClearAllPools();
            using (var conn = new NpgsqlConnection(admin))
            {
                conn.Open();
                // The force option also ends any other sessions still connected, so the drop is
                // not blocked by them.
                new NpgsqlCommand("drop database if exists " + name + " with (force)", conn).ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// Every class marked [Collection("db")] shares one DbFixture instance, which is created before
    /// the first test and disposed after the last.
    /// </summary>
    [CollectionDefinition("db")]
    public class DbCollection : ICollectionFixture<DbFixture>
    {
    }

    /// <summary>
    /// Calls APIs through the platform's dispatcher, as the host does.
    /// </summary>
    [Collection("db")]
    public abstract class ApiTest
    {
        protected static CloudDataEntity Call(string api, object args = null, int menu = 0)
        {
            // Null args go out as an empty JSON object. The menu id is passed on to the
            // dispatcher, and several APIs return different results depending on it.
            return ApiDispatcher.Invoke(api, JsonConvert.SerializeObject(args ?? new { }), menu);
        }

        protected static CloudDataEntity Ok(string api, object args = null, int menu = 0)
        {
            CloudDataEntity result = Call(api, args, menu);
            // Code 0 means success; on failure, the assertion message shows the API name and the
            // returned MessageInfo.
            Assert.True(result.Code == 0, api + ": " + result.MessageInfo);
            return result;
        }

        protected static DbBase Db()
        {
            // Each call opens a new connection, and the caller must dispose it.
            return new DbBase(ConfigHelper.GetValue("DbBase"));
        }

        protected static void Exec(string sql, object args = null)
        {
            using (DbBase db = Db()) db.Execute(sql, args);
        }

        protected static DbObject Row(string sql, object args = null)
        {
            using (DbBase db = Db()) return db.QueryObject(sql, args);
        }

        protected static void SetParam(string code, bool on)
        {
            // The delete followed by the insert replaces any existing row for the code. Turning a
            // parameter off writes the value 0 rather than removing the row.
            Exec("delete from s_sysparams where code=@code; insert into s_sysparams(code, value) values(@code, @value)",
                new { code, value = on ? "1" : "0" });
        }

        /// <summary>
        /// Runs act with the parameter on and turns it off again, so no test depends on another's order.
        /// </summary>
        protected static void WithParam(string code, Action act)
        {
            SetParam(code, true);
            try
            {
                act();
            }
            finally
            {
                // The parameter is reset in finally, so a failing act still leaves it at 0 for the
                // next test.
                SetParam(code, false);
            }
        }
    }
}
