/*
 * Tests the cross-region bill APIs under business.msell and business.msellget, and the cross
 * report business.move.sub.msellfields.get, over the tables u_msell, u_msellstyle and u_msellsub.
 * Most tests create a draft with NewBill, add one style line with AddLine and run approval and
 * posting with Post. They then check the stored row through Bill or the API output. Receiving and
 * review are accepted only after Post, and the tests walk those orders, including their refusals.
 * The constructor seeds merchants and depots of its own, so balance and lock checks use rows the
 * shared test data does not touch.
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
    /// Cross-region bills (跨区调拨发货单), their receiving steps, review and cross report (issue 4).
    /// </summary>
    public class MoveSellTests : ApiTest
    {
        /// <summary>
        /// Formatted once as yyyy-MM-dd and sent as set_date and as the state date; sure_date is
        /// later compared with DateTime.Today.
        /// </summary>
        private static readonly string Today = DateTime.Today.ToString("yyyy-MM-dd");

        /// <summary>
        /// xUnit creates a new instance for each test, so this runs before every test, and on
        /// conflict do nothing keeps the repeated inserts from failing. DSL carries a far-off
        /// lock_date, which makes it a locked receiving depot.
        /// </summary>
        public MoveSellTests()
        {
            // 自己的商户和店铺：账目断言不受其它单据影响；DSL 已锁帐
            Exec(@"insert into b_merchant(id, merchantid, s_name, parentid) values
    ('MS1', 'MS1', '发货公司', 'MS1'), ('MS2', 'MS2', '收货公司', 'MS2') on conflict do nothing;
insert into b_depot(id, depotid, s_name, merchant_id, lock_date) values
    ('DS1', 'KQ01', '发货仓', 'MS1', null), ('DS2', 'KQ02', '收货店', 'MS2', null),
    ('DSL', 'KQ03', '锁帐店', 'MS2', '2999-12-31') on conflict do nothing;");
        }

        /// <summary>
        /// Defaults use depots D1 and D3 and merchants M1 and M2. The id is made here, so the
        /// caller can find the bill without reading the response.
        /// </summary>
        private static string NewBill(string setdepot = "D1", string depot = "D3", string setm = "M1", string m = "M2")
        {
            string id = Guid.NewGuid().ToString("N");
            Ok("business.msell.item.add", new { id, setdepot_id = setdepot, depot_id = depot, setmerchant_id = setm,
                merchant_id = m, d_type = 0, set_date = Today });
            return id;
        }

        // 一个款式明细：K1 两件、K2 三件，现价 100，结算价 80，收货结算价 90
        private static string AddLine(string bill)
        {
            string line = Guid.NewGuid().ToString("N");
            // Totals follow from the five pieces: 5 × 100 = 500 list (msum), 5 × 80 = 400 settled
            // (mmum), 5 × 90 = 450 receiver settled (bbsum).
            Ok("business.msell.sub.save", new
            {
                code = bill,
                data_style = new { id = line, style_id = "S1", x_price = 100, discount = 0.8, s_price = 80, nums = 5,
                    j_price = 50, j_cost = 50, comment = "款备注", get_x_price = 100, get_discount = 0.9, get_s_price = 90 },
                data_sub = new[] { new { clothing_id = "K1", nums = 2 }, new { clothing_id = "K2", nums = 3 } }
            });
            return line;
        }

        /// <summary>
        /// Returns the raw result instead of asserting, so callers can check either success or a
        /// refusal.
        /// </summary>
        private static CloudDataEntity States(string api, string bill, int states)
        {
            return Call(api, new { id = bill, states, date = Today });
        }

        /// <summary>
        /// Approval (1) must come before posting (2); state 2 on its own is refused.
        /// </summary>
        private static void Post(string bill)
        {
            Assert.Equal(0, States("business.msell.states.edit", bill, 1).Code);
            Assert.Equal(0, States("business.msell.states.edit", bill, 2).Code);
        }

        private static DbObject Bill(string id)
        {
            return Row("select * from u_msell where id=@id", new { id });
        }

        /// <summary>
        /// Data of a list result is JSON array text.
        /// </summary>
        private static JArray Rows(CloudDataEntity result)
        {
            return JArray.Parse((string)result.Data);
        }

        /// <summary>
        /// Refusals come back as code 400 rather than as exceptions, and MessageInfo is shown if
        /// the code check fails.
        /// </summary>
        private static void Refused(CloudDataEntity result, string message)
        {
            Assert.True(400 == result.Code, result.MessageInfo);
            Assert.Contains(message, result.MessageInfo);
        }

        [Fact]
        public void AddIsRefusedWhileP1002013IsOn()
        {
            // The add is refused only inside WithParam; NewBill after it succeeds, so the
            // parameter affects only the lambda.
            WithParam("P1002013", () => Refused(Call("business.msell.item.add", new { id = "x", setdepot_id = "D1", depot_id = "D3" }), "必须参照通知单"));
            string id = NewBill();
            Assert.StartsWith("KQ", Bill(id).GetString("code"));
            Assert.Equal("D3", Bill(id).GetString("depot_id"));
        }

        [Fact]
        public void EditChangesTheHeader()
        {
            string id = NewBill();
            Ok("business.msell.item.edit", new { id, setdepot_id = "D1", depot_id = "D2", merchant_id = "M1", comment = "改" });
            Assert.Equal("D2", Bill(id).GetString("depot_id"));
            Assert.Equal("改", Bill(id).GetString("comment"));
        }

        [Fact]
        public void DelRemovesBillAndLines()
        {
            string id = NewBill();
            AddLine(id);
            Ok("business.msell.item.del", new { id });
            Assert.True(Bill(id).IsEmpty());
            Assert.Equal(0, Row("select count(*) n from u_msellsub where code=@id", new { id }).GetInt32("n"));
        }

        [Fact]
        public void BatchDelRemovesEveryBill()
        {
            string a = NewBill(), b = NewBill();
            AddLine(b);
            // Batch delete takes an array of objects that each carry an id, and bill b's style
            // rows are removed along with it.
            Ok("business.msell.batch.item.del", new { id = new[] { new { id = a }, new { id = b } } });
            Assert.True(Bill(a).IsEmpty() && Bill(b).IsEmpty());
            Assert.Equal(0, Row("select count(*) n from u_msellstyle where code=@b", new { b }).GetInt32("n"));
            string draft = NewBill(), posted = NewBill(), plan = MovePlanTests.Plan(1, true);
            Post(posted);
            // A batch that mixes a draft and a posted bill is refused as a whole, and neither bill
            // is removed.
            Refused(Call("business.msell.batch.item.del", new { id = new[] { new { id = draft }, new { id = posted } } }), "已登帐");
            Assert.False(Bill(draft).IsEmpty() || Bill(posted).IsEmpty());
            // Taking a notice into a bill marks the notice; deleting that bill with P1007006 on
            // sets its ov_sure back to 0.
            Ok("business.msellrz.tztomove.ref", new { id = plan });
            string fromPlan = Row("select id from u_msell where cz_id=@plan", new { plan }).GetString("id");
            WithParam("P1007006", () => Ok("business.msell.batch.item.del", new { id = new[] { new { id = fromPlan } } }));
            Assert.Equal(0, MovePlanTests.Notice(plan).GetInt32("ov_sure"));
        }

        [Fact]
        public void PageListsBillsWithDepotNamesAndWeight()
        {
            string id = NewBill();
            AddLine(id);
            CloudDataEntity page = Ok("business.msell.page.get", new { pageindex = 1 });
            JToken row = Rows(page).Single(r => (string)r["id"] == id);
            Assert.True(page.RecordCount >= 1);
            // The depot names come from the depot rows for D1 and D3. st_weight 1000 and sh_nums 5
            // come from the one line added above.
            Assert.Equal("总仓", (string)row["setdepot_name"]);
            Assert.Equal("分公司店", (string)row["depot_name"]);
            Assert.Equal(1000m, (decimal)row["st_weight"]);
            Assert.Equal(5m, (decimal)row["sh_nums"]);
        }

        [Fact]
        public void SubSaveStoresLinesAndTotals()
        {
            string id = NewBill();
            AddLine(id);
            DbObject bill = Bill(id);
            Assert.Equal(5m, bill.GetDecimal("sh_nums"));
            Assert.Equal(500m, bill.GetDecimal("msum"));
            Assert.Equal(400m, bill.GetDecimal("mmum"));
            Assert.Equal(450m, bill.GetDecimal("bbsum"));
        }

        [Fact]
        public void SubEditChangesPricesAndTotals()
        {
            string id = NewBill(), line = AddLine(id);
            // Discount 0.6 with s_price 60 gives 5 × 60 = 300 for mmum, and every size row of the
            // line takes the new s_price.
            Ok("business.msell.sub.edit", new { id = line, code = id, x_price = 100, discount = 0.6, s_price = 60,
                j_price = 50, j_cost = 50, get_x_price = 100, get_discount = 0.9, get_s_price = 90 });
            Assert.Equal(300m, Bill(id).GetDecimal("mmum"));
            Assert.Equal(60m, Row("select max(s_price) p from u_msellsub where style_code=@line", new { line }).GetDecimal("p"));
        }

        [Fact]
        public void SubDelRemovesLineAndTotals()
        {
            string id = NewBill(), line = AddLine(id);
            // Removing the only line brings sh_nums back to 0 and deletes its size rows.
            Ok("business.msell.sub.del", new { id = line, code = id });
            Assert.Equal(0m, Bill(id).GetDecimal("sh_nums"));
            Assert.Equal(0, Row("select count(*) n from u_msellsub where code=@id", new { id }).GetInt32("n"));
        }

        [Fact]
        public void StyleGetAndSubGetReturnLines()
        {
            string id = NewBill(), line = AddLine(id);
            JToken style = Rows(Ok("business.msell.style.get", new { id })).Single();
            Assert.Equal("ST001", (string)style["styleid"]);
            // spsums is the settled total of the line, 5 × 80 = 400.
            Assert.Equal(400m, (decimal)style["spsums"]);
            JArray subs = Rows(Ok("business.msell.sub.get", new { id = line }));
            // Size rows come back as M then L, matching K1 and K2.
            Assert.Equal(new[] { "M", "L" }, subs.Select(r => (string)r["sizeid"]));
        }

        [Fact]
        public void StatesEditApprovesPostsAndUndoes()
        {
            string id = NewBill();
            // Posting a draft that has not been approved is refused.
            Refused(States("business.msell.states.edit", id, 2), "未审核");
            Post(id);
            Assert.Equal(1, Bill(id).GetInt32("sure"));
            Assert.Equal(DateTime.Today, Bill(id).GetDateTime("sure_date").Date);
            // Undoing approval while posted is refused; state 4 undoes posting first, then 3
            // undoes approval, leaving sure and chk_sure both 0.
            Refused(States("business.msell.states.edit", id, 3), "已登帐");
            Ok("business.msell.states.edit", new { id, states = 4 });
            Ok("business.msell.states.edit", new { id, states = 3 });
            Assert.Equal(0, Bill(id).GetInt32("sure") + Bill(id).GetInt32("chk_sure"));
        }

        [Fact]
        public void ReceivingStepsRunAndUndoInOrder()
        {
            string id = NewBill();
            AddLine(id);
            Post(id);
            // Receiving runs on its own API: 1 then 2 sets get_sure, 4 clears get_sure while
            // getchk_sure stays 1, and 3 then clears getchk_sure.
            Assert.Equal(0, States("business.msellget.states.edit", id, 1).Code);
            Assert.Equal(0, States("business.msellget.states.edit", id, 2).Code);
            Assert.Equal(1, Bill(id).GetInt32("get_sure"));
            Assert.Equal(0, States("business.msellget.states.edit", id, 4).Code);
            Assert.Equal(new[] { 1, 0 }, new[] { Bill(id).GetInt32("getchk_sure"), Bill(id).GetInt32("get_sure") });
            Assert.Equal(0, States("business.msellget.states.edit", id, 3).Code);
            Assert.Equal(0, Bill(id).GetInt32("getchk_sure"));
        }

        [Fact]
        public void ReceivingStepsOutOfOrderAreRefused()
        {
            string id = NewBill();
            // Receiving needs a posted bill; once posted, step 2 needs step 1, and step 4 needs
            // step 2.
            Refused(States("business.msellget.states.edit", id, 1), "未登帐");
            Post(id);
            Refused(States("business.msellget.states.edit", id, 2), "未审核");
            Refused(States("business.msellget.states.edit", id, 4), "已反登帐");
            // Results are not checked here; these two steps only set up the received state.
            States("business.msellget.states.edit", id, 1);
            States("business.msellget.states.edit", id, 2);
            // With step 2 in place, undoing step 1 is refused, and so is undoing the bill's
            // posting.
            Refused(States("business.msellget.states.edit", id, 3), "已登帐");
            Refused(States("business.msell.states.edit", id, 4), "已收货");
        }

        [Fact]
        public void ReceiverPricesAreReadAndUpdated()
        {
            string id = NewBill(), line = AddLine(id);
            // The receiver view reads get_s_price 90 from AddLine, and updating it to 70 gives
            // bbsum 5 × 70 = 350.
            JToken style = Rows(Ok("business.msell.getdpt.style.get", new { id })).Single();
            Assert.Equal(90m, (decimal)style["get_s_price"]);
            Ok("business.msell.getdpt.price.update", new { id, data = new[] { new { id = line, get_s_price = 70, get_discount = 0.7 } } });
            Assert.Equal(350m, Bill(id).GetDecimal("bbsum"));
            Assert.Equal(70m, Row("select max(get_s_price) p from u_msellsub where code=@id", new { id }).GetDecimal("p"));
        }

        [Fact]
        public void ReviewListsOnlyPostedBillsAndTheirLines()
        {
            string draft = NewBill(), posted = NewBill();
            AddLine(posted);
            Post(posted);
            // The review list holds only posted bills. fhdata.sub.get returns one row per style
            // line with nums 5, and it refuses an unknown id.
            JArray rows = Rows(Ok("business.msell.fhdata.page.get", new { pageindex = 1 }));
            Assert.Contains(rows, r => (string)r["id"] == posted);
            Assert.DoesNotContain(rows, r => (string)r["id"] == draft);
            Assert.Equal(5m, (decimal)Rows(Ok("business.msell.fhdata.sub.get", new { id = posted })).Single()["nums"]);
            Refused(Call("business.msell.fhdata.sub.get", new { id = "none" }), "单据不存在");
        }

        [Fact]
        public void ReviewStateIsRefusedForUnpostedBillOrLockedDepot()
        {
            string id = NewBill();
            // Review state 1 needs a posted bill, and it is refused when the receiving depot is
            // DSL, whose lock_date lies ahead.
            Refused(Call("business.msell.fhdata.states.edit", new { id, states = 1 }), "没有登帐");
            Post(id);
            Ok("business.msell.fhdata.states.edit", new { id, states = 1 });
            Assert.Equal(1, Bill(id).GetInt32("getchk_sure"));
            string locked = NewBill("D1", "DSL", "M1", "MS2");
            Post(locked);
            Refused(Call("business.msell.fhdata.states.edit", new { id = locked, states = 1 }), "收货地已锁帐");
        }

        [Fact]
        public void PriceEditChangesLinesTotalsAndAccounts()
        {
            // Uses the seeded DS1, DS2, MS1 and MS2, so the two u_merchant_account balances
            // checked below come from this bill alone.
            string id = NewBill("DS1", "DS2", "MS1", "MS2"), line = AddLine(id);
            Post(id);
            // For 5 pieces: x_price 120 gives msum 600, s_price 72 gives mmum 360 and get_s_price
            // 60 gives bbsum 300. The sender's balance becomes 360 and the receiver's −300.
            // log_s_price 80 is kept in u_finan_price.
            CloudDataEntity result = Ok("business.msell.fhdata.price.edit", new
            {
                id,
                data = new[] { new { id = line, code = id, x_price = 120, discount = 0.6, s_price = 72, nums = 5,
                    log_x_price = 100, log_discount = 0.8, log_s_price = 80, get_x_price = 120, get_discount = 0.5, get_s_price = 60 } },
                main_data = new { selltype = "1", getselltype = "2" }
            });
            JObject bill = JObject.Parse((string)result.Data);
            Assert.Equal(600m, (decimal)bill["msum"]);
            Assert.Equal(360m, (decimal)bill["mmum"]);
            Assert.Equal(300m, (decimal)bill["bbsum"]);
            Assert.Equal("2", (string)bill["getselltype"]);
            Assert.Equal(360m, (decimal)Rows(Ok("business.msell.fhdata.sub.get", new { id })).Single()["spsums"]);
            Assert.Equal(80m, Row("select log_s_price from u_finan_price where style_id=@line", new { line }).GetDecimal("log_s_price"));
            Assert.Equal(360m, Row("select balance from u_merchant_account where merchant_id='MS1'").GetDecimal("balance"));
            Assert.Equal(-300m, Row("select balance from u_merchant_account where merchant_id='MS2'").GetDecimal("balance"));
        }

        [Fact]
        public void CrossReportRowsHaveEveryColumnOfEachMenu()
        {
            string id = NewBill();
            AddLine(id);
            // With P1022005 on, each of four menu ids has its field definition from Invoke checked
            // against its rows from InvokeReport.
            WithParam("P1022005", () =>
            {
                foreach (int menu in new[] { 2001009, 1022006, 1022005, 1022003 })
                {
                    string json = JsonConvert.SerializeObject(new { id, filter_styleattr_visible = true,
                        user_menu_power = new { itemid = menu, byViewcost = true, byViewpirce = true } });
                    JObject define = JObject.Parse((string)ApiDispatcher.Invoke("business.move.sub.msellfields.get", json, menu).Data);
                    CloudDataEntity data = ApiDispatcher.InvokeReport("business.move.sub.msellfields.get", json, menu);
                    Assert.Equal(0, data.Code);
                    JArray rows = Rows(data);
                    // Two rows, one for each size of the single line.
                    Assert.Equal(2, rows.Count);
                    foreach (JToken field in define["group_fields"])
                    {
                        // Field names in group_fields carry a three-character prefix that row keys
                        // lack, so Substring(3) strips it before the lookup.
                        Assert.True(rows[0][((string)field["Field"]).Substring(3)] != null, menu + ": " + field["Field"]);
                    }
                }
            });
            // Without the extra flags, menu 1022003 still gives the K2 row: 3 pieces at receiver
            // price 90 make getspsums 270.
            Assert.Contains(Rows(ApiDispatcher.InvokeReport("business.move.sub.msellfields.get",
                JsonConvert.SerializeObject(new { id }), 1022003)), r => (int)r["nums"] == 3 && (decimal)r["getspsums"] == 270m);
        }
    }
}
