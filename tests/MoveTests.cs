/*
 * Tests the same-region transfer bill APIs under business.move and business.moveget, which keep
 * bills in u_move and size rows in u_movesub. Add creates a draft and Line saves one style line
 * with two sizes. Step sends a series of state codes and returns only the last message, so null
 * means the final step passed. Totals on u_move are refreshed after each line change. State
 * changes follow a fixed order: approve before post, undo post before undo approval, and receiving
 * only after posting.
 */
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
    public class MoveTests : MoveApiTest
    {
        /// <summary>
        /// Bill states and receiving states use separate APIs, and the same code means a different
        /// step in each.
        /// </summary>
        private const string States = "business.move.states.edit", GetStates = "business.moveget.states.edit";

        /// <summary>
        /// sum_backmoney follows sum_jmoney × backrate: 160 × 0.1 = 16 after the line is replaced,
        /// and 400 × 0.2 = 80 after the edit.
        /// </summary>
        private static string Add()
        {
            string id = N();
            Ok("business.move.item.add", new { id, setdepot_id = "D1", depot_id = "D2", setmerchant_id = "M1", merchant_id = "M1", backrate = "0.1" });
            return id;
        }

        // one style line: K1 (size M) m, K2 (size L) l, at 100 / 80
        private static string Line(string code, int m = 2, int l = 3, string lineId = null)
        {
            // Passing lineId reuses an existing style line, which sub.save replaces instead of
            // adding a second one.
            string id = lineId ?? N();
            Ok("business.move.sub.save", new
            {
                code,
                data_style = new { id, style_id = "S1", x_price = 100, discount = 0.8, s_price = 80, j_price = 80, j_cost = 50, comment = "备注" },
                data_sub = new[] { new { clothing_id = "K1", nums = m }, new { clothing_id = "K2", nums = l } }
            });
            return id;
        }

        // runs the state steps in order; the message of the last one (null when it passed)
        private static string Step(string api, string id, params int[] steps)
        {
            // message is overwritten on each step, so an earlier refusal is lost if a later step
            // passes. The fixed date is the one sure_date is checked against.
            string message = null;
            foreach (int states in steps)
            {
                message = Call(api, new { id, states, date = "2026-03-02", comment = "ok" }).MessageInfo;
            }
            return message;
        }

        private static DbObject Bill(string id)
        {
            return Row("select * from u_move where id=@id", new { id });
        }

        [Fact]
        public void AddNumbersADraftAndP1002012RefusesIt()
        {
            DbObject b = Bill(Add());
            Assert.StartsWith("DB", b.GetString("code"));
            // A new bill has states 0 and creator admin, joined into one string.
            Assert.Equal("0admin", b.GetString("states") + b.GetString("creator"));
            // With P1002012 on, an add made without a notice is refused with this message.
            WithParam("P1002012", () => Assert.Equal("同区调拨发货单必须参照通知单",
                Fail("business.move.item.add", new { id = N(), setdepot_id = "D1", depot_id = "D2" })));
        }

        [Fact]
        public void EditChangesHeaderAndIsRefusedOnceApproved()
        {
            string id = Add();
            Line(id);
            Ok("business.move.item.edit", new { id, setdepot_id = "D1", depot_id = "D3", comment = "改", backrate = "0.2" });
            Assert.Equal("D3改80.00", Bill(id).GetString("depot_id") + Bill(id).GetString("comment") + Bill(id).GetString("sum_backmoney"));
            // Once the bill is approved, the header may no longer change.
            Step(States, id, 1);
            Assert.Equal("单据已审核，不允许此操作！", Fail("business.move.item.edit", new { id, setdepot_id = "D1", depot_id = "D2" }));
        }

        [Fact]
        public void DelRemovesBillLinesAndBoxes()
        {
            string id = Add();
            Line(id);
            // A box row tied to the bill by cz_id must also go on delete; the three counts must
            // add up to 0.
            Exec("insert into u_tmbox(id, cz_id) values(@box, @id)", new { box = N(), id });
            Ok("business.move.item.del", new { id });
            Assert.Equal(0L, Row(@"select (select count(*) from u_move where id=@id) + (select count(*) from u_movesub where code=@id)
 + (select count(*) from u_tmbox where cz_id=@id) n", new { id }).GetValue("n"));
        }

        [Fact]
        public void BatchDelRemovesTheBills()
        {
            string a = Add(), b = Add();
            Line(b);
            // Here the id list is sent as serialized JSON text rather than as an array.
            Ok("business.move.batch.item.del", new { id = JsonConvert.SerializeObject(new[] { new { id = a }, new { id = b } }) });
            Assert.True(Bill(a).IsEmpty() && Bill(b).IsEmpty());
            Assert.True(Row("select id from u_movesub where code=@b", new { b }).IsEmpty());
            string c = Add(), plan = MovePlanTests.Plan(0, true);
            Step(States, c, 1);
            Assert.Equal("单据已审核，不允许此操作！", Fail("business.move.batch.item.del", new { id = JsonConvert.SerializeObject(new[] { new { id = c } }) }));
            Assert.False(Bill(c).IsEmpty());
            Ok("business.moverz.tztomove.ref", new { id = plan });
            string fromPlan = Row("select id from u_move where cz_id=@plan", new { plan }).GetString("id");
            // P1007005 allows deleting a bill made from a notice, and the delete sets the notice's
            // ov_sure back to 0.
            WithParam("P1007005", () => Ok("business.move.batch.item.del", new { id = JsonConvert.SerializeObject(new[] { new { id = fromPlan } }) }));
            Assert.Equal(0, MovePlanTests.Notice(plan).GetInt32("ov_sure"));
        }

        [Fact]
        public void PageGetListsBillsAndMenu3001018OnlyPosted()
        {
            string id = Add();
            Line(id);
            var args = new { pageindex = 1, data = new[] { new { id } } };
            CloudDataEntity r = Ok("business.move.page.get", args);
            JObject row = (JObject)JArray.Parse((string)r.Data).Single();
            // RecordCount 1, the two depot names and st_weight 1000 are joined into one expected
            // string.
            Assert.Equal("1总仓一号店1000", r.RecordCount + (string)row["setdepot_name"] + (string)row["depot_name"] + (int)row["st_weight"]);
            // Menu 3001018 lists only posted bills: 0 before steps 1 and 2, 1 after them.
            Assert.Equal(0, Ok("business.move.page.get", args, 3001018).RecordCount);
            Step(States, id, 1, 2);
            Assert.Equal(1, Ok("business.move.page.get", args, 3001018).RecordCount);
        }

        [Fact]
        public void SubSaveReplacesTheLineRefusesBlankClothingAndRefreshesTotals()
        {
            string id = Add();
            string line = Line(id);
            // Saving the same line id with 1 and 1 replaces its two size rows. The count stays 2
            // and the totals become 2 pieces, 200 list, 160 settled, 16 back money and discount
            // 0.8.
            Line(id, 1, 1, line);
            Assert.Equal(2L, Row("select count(*) n from u_movesub where style_code=@line", new { line }).GetValue("n"));
            DbObject b = Bill(id);
            Assert.Equal(new[] { 2m, 200m, 160m, 16m, 0.8m }, new[] { "sum_nums", "sum_xmoney", "sum_jmoney", "sum_backmoney", "discount" }.Select(b.GetDecimal));
            // A clothing_id that is not found refuses the whole save.
            Assert.Equal("未找到此货号，请重新输入！", Fail("business.move.sub.save",
                new { code = id, data_style = new { id = N() }, data_sub = new[] { new { clothing_id = "0", nums = 1 } } }));
        }

        [Fact]
        public void SubEditChangesPricesAndTotals()
        {
            string id = Add();
            string line = Line(id);
            // With s_price and j_price both 50, the 5 pieces give sum_jmoney 250.
            Ok("business.move.sub.edit", new { code = id, id = line, x_price = 100, discount = 0.5, s_price = 50, j_price = 50, j_cost = 40, comment = "改价" });
            Assert.Equal(50m, Row("select max(s_price) p from u_movesub where style_code=@line", new { line }).GetDecimal("p"));
            Assert.Equal(250m, Bill(id).GetDecimal("sum_jmoney"));
        }

        [Fact]
        public void SubDelRemovesTheLineAndRefreshesTotals()
        {
            string id = Add();
            Line(id);
            // A second line of 1 piece is added and then deleted, leaving the first line's 5.
            Ok("business.move.sub.del", new { code = id, id = Line(id, 1, 0) });
            Assert.Equal(5, Bill(id).GetInt32("sum_nums"));
        }

        [Fact]
        public void StyleGetReturnsTheStyleLines()
        {
            string id = Add();
            Line(id);
            JToken row = JArray.Parse((string)Ok("business.move.style.get", new { id }).Data).Single();
            // nums 5 is the total of the line's two sizes.
            Assert.Equal("ST001 5", row["styleid"] + " " + row["nums"]);
        }

        [Fact]
        public void SubGetReturnsTheSizeRows()
        {
            JArray rows = JArray.Parse((string)Ok("business.move.sub.get", new { id = Line(Add()) }).Data);
            Assert.Equal(new[] { "M2", "L3" }, rows.Select(r => (string)r["sizeid"] + r["nums"]));
        }

        [Fact]
        public void StatesEditApprovesPostsAndUndoes()
        {
            string id = Add();
            // Posting a draft is refused; approve then post both pass, so Step returns null.
            Assert.Equal("单据未审核，不允许登帐！", Step(States, id, 2));
            Assert.Null(Step(States, id, 1, 2));
            DbObject b = Bill(id);
            Assert.Equal("2 1 admin", b.GetString("states") + " " + b.GetString("sure") + " " + b.GetString("chk_operator"));
            Assert.Equal(new DateTime(2026, 3, 2), b.GetDateTime("sure_date"));
            Assert.Equal("单据已登帐，不允许此操作！", Step(States, id, 3));
            // Undo post (4) must come before undo approval (3).
            Assert.Null(Step(States, id, 4, 3));
            Assert.Equal("0 0 0", Row("select concat_ws(' ', states, chk_sure, sure) s from u_move where id=@id", new { id }).GetString("s"));
        }

        [Fact]
        public void MovegetStatesEditRunsTheFourReceivingSteps()
        {
            string id = Add();
            // Moves the bill to depot DG, which has a lock_date, before the bill is approved and
            // posted.
            Exec(@"insert into b_depot(id, depotid, s_name, merchant_id, lock_date) values('DG', 'CK08', '锁帐店', 'M1', '2026-01-31') on conflict do nothing;
update u_move set depot_id = 'DG' where id = @id", new { id });
            Step(States, id, 1, 2);
            Ok(GetStates, new { id, states = 1 });
            // On the receiving API, step 3 after step 1 sets get_sure; afterwards undoing the
            // bill's posting is refused, and 4 then 2 undo receiving.
            Assert.Null(Step(GetStates, id, 3));
            Assert.Equal("1 1 admin", Row("select concat_ws(' ', getchk_sure, get_sure, getsure_operator) s from u_move where id=@id", new { id }).GetString("s"));
            Assert.Equal("单据已收货，不允许此操作！", Step(States, id, 4));
            Assert.Null(Step(GetStates, id, 4, 2));
            Assert.Equal("0 0", Row("select concat_ws(' ', getchk_sure, get_sure) s from u_move where id=@id", new { id }).GetString("s"));
        }

        [Fact]
        public void MovegetStatesEditRefusesStepsTheStateForbids()
        {
            string id = Add();
            // Each call asks for a receiving step whose precondition is missing. The last two
            // pairs run a step that passes and then one that is refused because it is already
            // done.
            Assert.Equal("单据未登帐，不允许收货审核！", Step(GetStates, id, 1));
            Step(States, id, 1, 2);
            Assert.Equal("单据未审核！", Step(GetStates, id, 2));
            Assert.Equal("单据已反审核！", Step(GetStates, id, 3));
            Assert.Equal("单据已反登帐！", Step(GetStates, id, 4));
            Assert.Equal("单据已审核！", Step(GetStates, id, 1, 1));
            Assert.Equal("单据已登帐！", Step(GetStates, id, 3, 2));
        }

        [Fact]
        public void PatchSearchBillDetailGivesARunnableSelect()
        {
            string a = Add(), b = Add();
            Line(a);
            Line(b, 1, 0);
            // The API returns SQL text, not rows. Running it must give the filter API's columns in
            // order and one row per size row: 4 rows totalling 6 pieces (5 for a, 1 for b).
            string sql = (string)Ok("business.move.patchseachbilldetail.get", new { main_data = new[] { new { id = a }, new { id = b } } }).Data;
            var names = JArray.Parse((string)Ok("business.move.patchseachbilldetail.filter").Data).Select(f => (string)f["FieldName"]);
            // The connection from Db() is disposed when the block ends.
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
            string args = JsonConvert.SerializeObject(new { id, filter_styleattr_visible = "1", user_menu_power = new { byViewcost = true } });
            // Ok receives the arguments as a JObject, while InvokeReport takes the same JSON as
            // text.
            JObject define = JObject.Parse((string)Ok("business.move.sub.movefields.get", JObject.Parse(args)).Data);
            CloudDataEntity r = ApiDispatcher.InvokeReport("business.move.sub.movefields.get", args);
            JArray rows = JArray.Parse((string)r.Data);
            // Row keys are the group field names without their three-character prefix.
            Assert.All(define["group_fields"], f => Assert.True(((JObject)rows[0]).ContainsKey(((string)f["Field"]).Substring(3))));
            // jhsums adds up to 250, matching 5 pieces × j_cost 50.
            Assert.Equal(250m, rows.Sum(x => (decimal)x["jhsums"]));
        }
    }

    /// <summary>
    /// Base for MoveTests that adds id generation and a failure helper to ApiTest.
    /// </summary>
    public abstract class MoveApiTest : ApiTest
    {
        protected static string N()
        {
            // A GUID as 32 hex digits without hyphens, used for bill, line and box ids.
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Asserts a nonzero code and returns the message, so tests can compare the exact refusal
        /// text.
        /// </summary>
        protected static string Fail(string api, object args)
        {
            CloudDataEntity r = Call(api, args);
            Assert.NotEqual(0, r.Code);
            return r.MessageInfo;
        }
    }
}
