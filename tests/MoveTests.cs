using System;
using System.Linq;
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Transfer.Tests
{
    /// <summary>
    /// Transfer bills (issue 3, BLMove).
    /// </summary>
    public class MoveTests : ApiTest
    {
        private static string N()
        {
            return Guid.NewGuid().ToString("N");
        }

        private static string Add()
        {
            string id = N();
            Ok("business.move.item.add", new { id, setdepot_id = "D1", depot_id = "D2", setmerchant_id = "M1", merchant_id = "M1", backrate = "0.1" });
            return id;
        }

        /// <summary>
        /// One style line: K1 (size M) and K2 (size L) at 100 / 80.
        /// </summary>
        private static string Line(string code, int m = 2, int l = 3, string lineId = null)
        {
            string id = lineId ?? N();
            Ok("business.move.sub.save", new
            {
                code,
                data_style = new { id, style_id = "S1", x_price = 100, discount = 0.8, s_price = 80, j_price = 80, j_cost = 50, comment = "备注" },
                data_sub = new[] { new { clothing_id = "K1", nums = m }, new { clothing_id = "K2", nums = l } }
            });
            return id;
        }

        private static void States(string api, string id, int states)
        {
            Ok(api, new { id, states, date = "2026-03-02", comment = "ok" });
        }

        private static string Fail(string api, object args, int menu = 0)
        {
            CloudDataEntity r = Call(api, args, menu);
            Assert.NotEqual(0, r.Code);
            return r.MessageInfo;
        }

        private static DbObject Bill(string id)
        {
            return Row("select * from u_move where id=@id", new { id });
        }

        [Fact]
        public void AddNumbersADraftAndP1002012RefusesIt()
        {
            string id = Add();
            DbObject b = Bill(id);
            Assert.StartsWith("DB", b.GetString("code"));
            Assert.Equal(0, b.GetInt32("states"));
            Assert.Equal("admin", b.GetString("creator"));
            SetParam("P1002012", true);
            try
            {
                Assert.Equal("同区调拨发货单必须参照通知单", Fail("business.move.item.add", new { id = N(), setdepot_id = "D1", depot_id = "D2" }));
            }
            finally
            {
                SetParam("P1002012", false);
            }
        }

        [Fact]
        public void EditChangesHeaderAndIsRefusedOnceApproved()
        {
            string id = Add();
            Ok("business.move.item.edit", new { id, setdepot_id = "D1", depot_id = "D3", merchant_id = "M2", comment = "改", backrate = "" });
            Assert.Equal("D3", Bill(id).GetString("depot_id"));
            Assert.Equal("改", Bill(id).GetString("comment"));
            States("business.move.states.edit", id, 1);
            Assert.Equal("单据已审核，不允许此操作！", Fail("business.move.item.edit", new { id, setdepot_id = "D1", depot_id = "D2" }));
            Assert.Equal("单据已审核，不允许此操作！", Fail("business.move.sub.save", new { code = id, data_style = new { id = N() }, data_sub = new object[0] }));
        }

        [Fact]
        public void DelRemovesBillLinesAndBoxes()
        {
            string id = Add();
            Line(id);
            Exec("insert into u_tmbox(id, cz_id) values(@box, @id)", new { box = N(), id });
            Ok("business.move.item.del", new { id });
            Assert.True(Bill(id).IsEmpty());
            Assert.Equal(0L, Row("select (select count(*) from u_movesub where code=@id) + (select count(*) from u_tmbox where cz_id=@id) n", new { id }).GetValue("n"));
        }

        [Fact]
        public void BatchDelRemovesDraftsAndRefusesApprovedOnes()
        {
            string a = Add(), b = Add();
            Line(b);
            Ok("business.move.batch.item.del", new { id = JsonConvert.SerializeObject(new[] { new { id = a }, new { id = b } }) });
            Assert.True(Bill(a).IsEmpty() && Bill(b).IsEmpty());
            string c = Add();
            States("business.move.states.edit", c, 1);
            Fail("business.move.batch.item.del", new { id = JsonConvert.SerializeObject(new[] { new { id = c } }) });
            Assert.False(Bill(c).IsEmpty());
        }

        [Fact]
        public void PageGetListsBillsAndMenu3001018OnlyPosted()
        {
            string id = Add();
            Line(id);
            var args = new { pageindex = 1, data = new[] { new { id } } };
            CloudDataEntity r = Ok("business.move.page.get", args);
            Assert.Equal(1, r.RecordCount);
            JObject row = (JObject)JArray.Parse((string)r.Data)[0];
            Assert.Equal("总仓", (string)row["setdepot_name"]);
            Assert.Equal("一号店", (string)row["depot_name"]);
            Assert.Equal(1000m, (decimal)row["st_weight"]);
            Assert.Equal(0, Ok("business.move.page.get", args, 3001018).RecordCount);
            States("business.move.states.edit", id, 1);
            States("business.move.states.edit", id, 2);
            Assert.Equal(1, Ok("business.move.page.get", args, 3001018).RecordCount);
            Assert.True(Ok("business.move.page.get", new { pageindex = 1 }).RecordCount >= 1);
        }

        [Fact]
        public void SubSaveReplacesTheLineRefusesBlankClothingAndRefreshesTotals()
        {
            string id = Add();
            string line = Line(id);
            Line(id, 1, 1, line);
            Assert.Equal(2L, Row("select count(*) n from u_movesub where style_code=@line", new { line }).GetValue("n"));
            DbObject b = Bill(id);
            Assert.Equal(2, b.GetInt32("sum_nums"));
            Assert.Equal(200m, b.GetDecimal("sum_xmoney"));
            Assert.Equal(160m, b.GetDecimal("sum_jmoney"));
            Assert.Equal(16m, b.GetDecimal("sum_backmoney"));
            Assert.Equal(0.8m, b.GetDecimal("discount"));
            Assert.Equal("未找到此货号，请重新输入！", Fail("business.move.sub.save", new
            {
                code = id,
                data_style = new { id = N(), style_id = "S1" },
                data_sub = new[] { new { clothing_id = "0", nums = 1 } }
            }));
        }

        [Fact]
        public void SubEditChangesPricesAndTotals()
        {
            string id = Add();
            string line = Line(id);
            Ok("business.move.sub.edit", new { code = id, id = line, x_price = 100, discount = 0.5, s_price = 50, j_price = 50, j_cost = 40, comment = "改价" });
            Assert.Equal(50m, Row("select max(s_price) p from u_movesub where style_code=@line", new { line }).GetDecimal("p"));
            Assert.Equal(250m, Bill(id).GetDecimal("sum_jmoney"));
        }

        [Fact]
        public void SubDelRemovesTheLineAndRefreshesTotals()
        {
            string id = Add();
            Line(id);
            string line = Line(id, 1, 0);
            Ok("business.move.sub.del", new { code = id, id = line });
            Assert.Equal(5, Bill(id).GetInt32("sum_nums"));
            Assert.True(Row("select * from u_movestyle where id=@line", new { line }).IsEmpty());
        }

        [Fact]
        public void StyleGetReturnsTheStyleLines()
        {
            string id = Add();
            Line(id);
            JArray rows = JArray.Parse((string)Ok("business.move.style.get", new { id }).Data);
            Assert.Equal("ST001", (string)rows.Single()["styleid"]);
            Assert.Equal(5, (int)rows[0]["nums"]);
        }

        [Fact]
        public void SubGetReturnsTheSizeRows()
        {
            string line = Line(Add());
            JArray rows = JArray.Parse((string)Ok("business.move.sub.get", new { id = line }).Data);
            Assert.Equal(new[] { "M", "L" }, rows.Select(r => (string)r["sizeid"]));
            Assert.Equal(3, (int)rows[1]["nums"]);
        }

        [Fact]
        public void StatesEditApprovesPostsAndUndoes()
        {
            string id = Add();
            Assert.Equal("单据未审核，不允许登帐！", Fail("business.move.states.edit", new { id, states = 2 }));
            States("business.move.states.edit", id, 1);
            Assert.Equal("admin", Bill(id).GetString("chk_operator"));
            States("business.move.states.edit", id, 2);
            DbObject b = Bill(id);
            Assert.Equal(new[] { 2, 1 }, new[] { b.GetInt32("states"), b.GetInt32("sure") });
            Assert.Equal(new DateTime(2026, 3, 2), b.GetDateTime("sure_date"));
            Assert.Equal("单据已登帐，不允许此操作！", Fail("business.move.states.edit", new { id, states = 3 }));
            States("business.move.states.edit", id, 4);
            States("business.move.states.edit", id, 3);
            b = Bill(id);
            Assert.Equal(new[] { 0, 0, 0 }, new[] { b.GetInt32("states"), b.GetInt32("chk_sure"), b.GetInt32("sure") });
        }

        [Fact]
        public void MovegetStatesEditRunsTheFourReceivingSteps()
        {
            string id = Add();
            States("business.move.states.edit", id, 1);
            States("business.move.states.edit", id, 2);
            const string api = "business.moveget.states.edit";
            States(api, id, 1);
            Assert.Equal(1, Bill(id).GetInt32("getchk_sure"));
            States(api, id, 3);
            Assert.Equal("admin", Bill(id).GetString("getsure_operator"));
            Assert.Equal("单据已收货，不允许此操作！", Fail("business.move.states.edit", new { id, states = 4 }));
            States(api, id, 4);
            States(api, id, 2);
            DbObject b = Bill(id);
            Assert.Equal(new[] { 0, 0 }, new[] { b.GetInt32("getchk_sure"), b.GetInt32("get_sure") });
        }

        [Fact]
        public void MovegetStatesEditRefusesStepsTheStateForbids()
        {
            const string api = "business.moveget.states.edit";
            string id = Add();
            Assert.Equal("单据未登帐，不允许收货审核！", Fail(api, new { id, states = 1, date = "2026-03-02" }));
            States("business.move.states.edit", id, 1);
            States("business.move.states.edit", id, 2);
            Assert.Equal("单据未审核！", Fail(api, new { id, states = 2, date = "2026-03-02" }));
            Assert.Equal("单据已反审核！", Fail(api, new { id, states = 3, date = "2026-03-02" }));
            Assert.Equal("单据已反登帐！", Fail(api, new { id, states = 4, date = "2026-03-02" }));
            States(api, id, 1);
            Assert.Equal("单据已审核！", Fail(api, new { id, states = 1, date = "2026-03-02" }));
            States(api, id, 3);
            Assert.Equal("单据已登帐！", Fail(api, new { id, states = 2, date = "2026-03-02" }));
        }

        [Fact]
        public void PatchSearchBillDetailGivesARunnableSelect()
        {
            string a = Add(), b = Add();
            Line(a);
            Line(b, 1, 0);
            string sql = (string)Ok("business.move.patchseachbilldetail.get", new { main_data = new[] { new { id = a }, new { id = b } } }).Data;
            var names = JArray.Parse((string)Ok("business.move.patchseachbilldetail.filter").Data).Select(f => (string)f["FieldName"]);
            using (DbBase db = Db())
            {
                var rows = db.Query(sql);
                Assert.Equal(names, rows.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
                Assert.Equal(4, rows.Rows.Count);
                Assert.Equal(6, Convert.ToInt32(rows.Compute("sum(nums)", "")));
            }
        }

        [Fact]
        public void CrossReportQueryGivesTheReportColumns()
        {
            string id = Add();
            Line(id);
            var args = JsonConvert.SerializeObject(new { id, filter_styleattr_visible = "1", user_menu_power = new { byViewcost = true } });
            var define = JObject.Parse((string)Ok("business.move.sub.movefields.get", JObject.Parse(args)).Data);
            CloudDataEntity r = ApiDispatcher.InvokeReport("business.move.sub.movefields.get", args);
            Assert.Equal(0, r.Code);
            JArray rows = JArray.Parse((string)r.Data);
            Assert.Equal(2, rows.Count);
            foreach (JToken f in define["group_fields"])
            {
                Assert.True(((JObject)rows[0]).ContainsKey(((string)f["Field"]).Substring(3)), (string)f["Field"]);
            }
            Assert.Equal(250m, rows.Sum(x => (decimal)x["jhsums"]));
        }
    }
}
