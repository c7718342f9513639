/*
 * Covers transfer notices through the business.moveplan APIs: creating and numbering, editing
 * lines and prices, status changes, deletes, page queries, discounts from depot tables, locked
 * periods, queued batch posting and the cross report. Plan builds a notice through the same APIs a
 * client calls and can also post it. Notice reads the header row back, so tests can check the
 * totals the APIs recompute. Tests that need global parameters wrap their calls in WithParam, so
 * the parameters are off again afterwards.
 */
using System;
using System.Linq;
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.BusinessLogic.RabbitMQ;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Transfer.Tests
{
    /// <summary>
    /// Transfer notices (issue 5).
    /// </summary>
    public class MovePlanTests : ApiTest
    {
        internal static string NewId() => Guid.NewGuid().ToString("N");

        /// <summary>
        /// Parses the JSON array string that list APIs return in Data.
        /// </summary>
        internal static JArray Rows(CloudDataEntity r) => JArray.Parse((string)r.Data);

        /// <summary>
        /// A notice D1 -> D2 (d_type 0) or D1 -> D3 (d_type 1) with one style line: K1 x3, K2 x1.
        /// </summary>
        internal static string Plan(int dType = 0, bool post = false, string setdepot = "D1")
        {
            string id = NewId();
            // The merchants follow the depots: M1 for the d_type 0 receiver D2, and M2 for the
            // d_type 1 receiver D3.
            Ok("business.moveplan.item.add", new { id, d_type = dType, setdepot_id = setdepot, depot_id = dType == 0 ? "D2" : "D3",
                setmerchant_id = "M1", merchant_id = dType == 0 ? "M1" : "M2", set_date = "2026-03-01" });
            // The style line gets the id code + "s", which tests use to address it. It holds 4
            // pieces at x_price 100, discount 0.8 and s_price 80, split into 3 of K1 and 1 of K2.
            Ok("business.moveplan.sub.save", new { code = id, data_style = new { id = id + "s", style_id = "S1", x_price = 100, discount = 0.8, s_price = 80, nums = 4 },
                data_sub = new[] { new { clothing_id = "K1", nums = 3 }, new { clothing_id = "K2", nums = 1 } } });
            // states 2 posts the notice.
            if (post) Ok("business.moveplan.states.edit", new { id, states = 2, date = "2026-03-02" });
            return id;
        }

        internal static DbObject Notice(string id) => Row("select * from u_moveplan where id=@id", new { id });

        [Fact]
        public void AddNumbersEachKind()
        {
            string id = NewId();
            // The code returned in Data is prefixed by kind: TZ for d_type 0 and KT for d_type 1.
            Assert.StartsWith("TZ", (string)Ok("business.moveplan.item.add", new { id, d_type = 0, setdepot_id = "D1", depot_id = "D2" }).Data);
            Assert.StartsWith("KT", (string)Ok("business.moveplan.item.add", new { id = NewId(), d_type = 1, setdepot_id = "D1", depot_id = "D3" }).Data);
            // A new notice starts with states 0.
            Assert.Equal(0, Notice(id).GetInt32("states"));
        }

        [Fact]
        public void EditChangesDraft()
        {
            string id = Plan();
            Ok("business.moveplan.item.edit", new { id, setdepot_id = "D1", depot_id = "D2", comment = "改" });
            Assert.Equal("改", Notice(id).GetString("comment"));
        }

        [Fact]
        public void DelRemovesNoticeAndLines()
        {
            string id = Plan();
            Ok("business.moveplan.item.del", new { id });
            Assert.True(Notice(id).IsEmpty());
            Assert.True(Row("select id from u_moveplansub where code=@id", new { id }).IsEmpty());
        }

        [Fact]
        public void BatchDelRemovesDraftsOnly()
        {
            string a = Plan(), b = Plan(), posted = Plan(post: true);
            // One posted notice in the batch makes the whole call fail with code 400.
            Assert.Equal(400, Call("business.moveplan.batch.item.del", new { id = new[] { new { id = a }, new { id = posted } } }).Code);
            // A batch made only of drafts is accepted.
            Ok("business.moveplan.batch.item.del", new { id = new[] { new { id = a }, new { id = b } } });
            Assert.True(Notice(a).IsEmpty() && Notice(b).IsEmpty());
        }

        [Fact]
        public void PageGetJoinsNamesSentAndLogistics()
        {
            string id = Plan(post: true);
            string code = Notice(id).GetString("code");
            // A logistics row keyed by the notice id supplies get_name for the page row.
            Exec("insert into u_logistics(id, code, get_name, exp_name) values(@l, @id, '李', '顺丰')", new { l = NewId(), id });
            // Turns the posted notice into a transfer bill before the page query.
            Ok("business.moverz.tztomove.ref", new { id });
            var r = Ok("business.moveplan.page.get", new { pageindex = 1, filter_code = code });
            var row = Rows(r).Single();
            Assert.Equal(1, r.RecordCount);
            // Expected: the seeded depot names, the wms_name text, the logistics receiver, and
            // dfnums 4, the notice's full quantity.
            Assert.Equal(("总仓", "一号店", "未下发", "李", 4m), ((string)row["setdepot_name"], (string)row["depot_name"], (string)row["wms_name"], (string)row["get_name"], (decimal)row["dfnums"]));
            // The same notice is also returned when the call carries menu 3001017.
            Assert.Equal(code, (string)Rows(Ok("business.moveplan.page.get", new { pageindex = 1, filter_code = code }, 3001017)).Single()["code"]);
        }

        [Fact]
        public void MsellPlanPageGetListsCrossRegionOnly()
        {
            string code = Notice(Plan(1)).GetString("code"), other = Notice(Plan()).GetString("code");
            // msellplan lists the d_type 1 notice but not the d_type 0 one.
            Assert.Single(Rows(Ok("business.msellplan.page.get", new { pageindex = 1, filter_code = code })));
            Assert.Empty(Rows(Ok("business.msellplan.page.get", new { pageindex = 1, filter_code = other })));
        }

        [Fact]
        public void SubSaveRefreshesTotals()
        {
            var n = Notice(Plan());
            // 4 pieces at x_price 100 give 400, and at s_price 80 give 320.
            Assert.Equal((4m, 400m, 320m), (n.GetDecimal("znums"), n.GetDecimal("xpsums"), n.GetDecimal("spsums")));
        }

        [Fact]
        public void SubEditChangesLinePrices()
        {
            string id = Plan();
            // s_price 50 times 4 pieces gives spsums 200.
            Ok("business.moveplan.sub.edit", new { code = id, id = id + "s", x_price = 100, discount = 0.5, s_price = 50, j_price = 0, j_cost = 0 });
            Assert.Equal(200m, Notice(id).GetDecimal("spsums"));
        }

        [Fact]
        public void SubDelRemovesLine()
        {
            string id = Plan();
            Ok("business.moveplan.sub.del", new { code = id, id = id + "s" });
            // Removing the only line leaves znums at 0.
            Assert.Equal(0m, Notice(id).GetDecimal("znums"));
        }

        [Fact]
        public void SubDelRefusedWhileQuotaPendingOrUnexpired()
        {
            string id = Plan();
            // A pending quota row (chk_sure 0) for the notice blocks the line delete with a credit
            // message.
            Exec("insert into u_quotasp(id, cz_id, chk_sure, end_date) values(@q, @id, 0, null)", new { q = id, id });
            Assert.Contains("临时信誉", Call("business.moveplan.sub.del", new { code = id, id = id + "s" }).MessageInfo);
            // An approved quota ending today still blocks the delete, with code 400.
            Exec("update u_quotasp set chk_sure=1, end_date=current_date where id=@id", new { id });
            Assert.Equal(400, Call("business.moveplan.sub.del", new { code = id, id = id + "s" }).Code);
            // A quota that ended yesterday no longer blocks it.
            Exec("update u_quotasp set end_date=current_date - 1 where id=@id", new { id });
            Ok("business.moveplan.sub.del", new { code = id, id = id + "s" });
        }

        [Fact]
        public void StyleGetListsLines()
        {
            string id = Plan();
            Assert.Equal("ST001", (string)Rows(Ok("business.moveplan.style.get", new { id })).Single()["styleid"]);
        }

        [Fact]
        public void SubGetListsSizes()
        {
            string id = Plan();
            var rows = Rows(Ok("business.moveplan.sub.get", new { id = id + "s" }));
            // Sizes come back in size_order, M then L.
            Assert.Equal(new[] { "ST00101M", "ST00101L" }, rows.Select(r => (string)r["sku_code"]));
        }

        [Fact]
        public void StatesEditAppliesPostsAndUndoes()
        {
            string id = Plan();
            // states 1 sets chk_sure and states 3 clears it. Below, states 2 posts the notice and
            // states 4 clears the posting.
            Ok("business.moveplan.states.edit", new { id, states = 1, date = "2026-03-02" });
            Assert.Equal(1, Notice(id).GetInt32("chk_sure"));
            Ok("business.moveplan.states.edit", new { id, states = 3 });
            Assert.Equal(0, Notice(id).GetInt32("chk_sure"));
            // The posting runs with P1022055 on. sure becomes 1, and the comment is stored as
            // sure_comment.
            WithParam("P1022055", () => Ok("business.moveplan.states.edit", new { id, states = 2, date = "2026-03-02", comment = "登" }));
            Assert.Equal((1, "登"), (Notice(id).GetInt32("sure"), Notice(id).GetString("sure_comment")));
            Ok("business.moveplan.states.edit", new { id, states = 4 });
            Assert.Equal(0, Notice(id).GetInt32("sure"));
        }

        [Fact]
        public void GetdptStyleGetGivesReceiverPrices()
        {
            string id = Plan();
            // The receiver's x_price equals the line's 100.
            Assert.Equal(100m, (decimal)Rows(Ok("business.moveplan.getdpt.style.get", new { id })).Single()["get_x_price"]);
        }

        [Fact]
        public void GetdptPriceUpdateRefreshesTotals()
        {
            string id = Plan();
            // A receiver price of 90 over 4 pieces gives getspsums 360.
            Ok("business.moveplan.getdpt.price.update", new { id, data = new[] { new { id = id + "s", get_s_price = 90, get_discount = 0.9 } } });
            Assert.Equal(360m, Notice(id).GetDecimal("getspsums"));
        }

        [Fact]
        public void SetdepotDhdisReadsSenderDiscount()
        {
            // on conflict keeps one discount row for D1 when this runs again in the same database.
            // A 0.5 discount of x_price 100 gives 50 each, so 200 for 4 pieces.
            Exec("insert into b_depot_dhdis(depot_id, discount) values('D1', 0.5) on conflict (depot_id) do update set discount = 0.5");
            string id = Plan();
            Ok("business.moveplan.setdepot.dhdis.get", new { id });
            Assert.Equal(200m, Notice(id).GetDecimal("spsums"));
            CloudDataEntity refused = Call("business.moveplan.setdepot.dhdis.get", new { id = Plan(post: true) });
            // A posted notice is refused with code 500.
            Assert.Equal((500, "非草稿状态的单不允许操作！"), (refused.Code, refused.MessageInfo));
        }

        [Fact]
        public void DepotDhdisReadsReceiverDiscount()
        {
            // A receiver discount of 0.9 on 100 gives 90 each, so 360 for 4 pieces in getspsums.
            Exec("insert into b_depot_dhdis(depot_id, discount) values('D2', 0.9) on conflict (depot_id) do update set discount = 0.9");
            string id = Plan();
            Ok("business.moveplan.depot.dhdis.get", new { id });
            Assert.Equal(360m, Notice(id).GetDecimal("getspsums"));
        }

        [Fact]
        public void BatchChksureChkPassesDraftRefusesPosted()
        {
            // A draft check returns Tag 0, while a posted notice is refused as already posted.
            Assert.Equal(0, Ok("business.moveplan.batch.chksure.chk", new { id = Plan(1), date = "2026-03-02" }).Tag);
            Assert.Contains("已登帐", Call("business.moveplan.batch.chksure.chk", new { id = Plan(post: true), date = "2026-03-02" }).MessageInfo);
        }

        [Fact]
        public void PostingRefusedInLockedPeriod()
        {
            // Depot DL has a lock date, and on conflict lets the insert run once per database.
            Exec("insert into b_depot(id, depotid, s_name, merchant_id, lock_date) values('DL', 'CK09', '锁帐仓', 'M1', '2026-03-31') on conflict do nothing");
            string id = Plan(setdepot: "DL");
            // Posting on the lock date, and a batch check dated before it, are both refused;
            // posting on the day after passes.
            Assert.Contains("锁帐", Call("business.moveplan.states.edit", new { id, states = 2, date = "2026-03-31" }).MessageInfo);
            Assert.Contains("锁帐", Call("business.moveplan.batch.chksure.chk", new { id, date = "2026-03-15" }).MessageInfo);
            Ok("business.moveplan.states.edit", new { id, states = 2, date = "2026-04-01" });
        }

        [Fact]
        public void BatchSureRabbitMQPostsAndMakesBillsInBackground()
        {
            string move = Plan(), msell = Plan(1), posted = Plan(post: true);
            var ids = new[] { new { id = move }, new { id = msell }, new { id = posted } };
            WithParam("P1001100", () =>
            {
                // With P1001100 on alone, the batch call fails with code 400.
                Assert.Equal(400, Call("business.moveplan.batch.sure.rabbitmq", new { ids }).Code);
                // With P1001109 on as well, the message reports 2 of the 3 ids queued.
                WithParam("P1001109", () => Assert.Contains("已排队 2 张", Ok("business.moveplan.batch.sure.rabbitmq", new { ids }).MessageInfo));
            });
            // Consume processes the queued messages in the test and returns 2.
            Assert.Equal(2, ProducterHelper.Consume());
            // The d_type 0 notice ends with sure 1 and ov_sure 1.
            Assert.Equal((1, 1), (Notice(move).GetInt32("sure"), Notice(move).GetInt32("ov_sure")));
            // A bill exists for each queued notice: u_move for the d_type 0 one and u_msell for
            // the d_type 1 one.
            Assert.False(Row("select id from u_move where cz_id=@move union all select id from u_msell where cz_id=@msell", new { move, msell }).IsEmpty());
            // The log states for the three ids, sorted and joined, must be exactly -1,0,0,1,1.
            Assert.Equal("-1,0,0,1,1", Row("select string_agg(states::text, ',' order by states) s from u_batchbill_log where updateid in (@move, @msell, @posted)", new { move, msell, posted }).GetString("s"));
        }

        [Fact]
        public void CrossReportGivesNamedColumns()
        {
            string id = Plan();
            // InvokeReport returns data rows, whereas Ok on the same API returns the report
            // definition.
            var r = ApiDispatcher.InvokeReport("business.move.sub.moveplanfields.get", Newtonsoft.Json.JsonConvert.SerializeObject(new { id }), 0);
            var row = (JObject)Rows(r).First();
            var define = JObject.Parse((string)Ok("business.move.sub.moveplanfields.get", new { id, filter_styleattr_visible = true }).Data);
            // Each group field, with its three-character tb. prefix cut off, must be a column of
            // the data row.
            Assert.All(define["group_fields"].Select(f => ((string)f["Field"]).Substring(3)), c => Assert.True(row.ContainsKey(c), c));
            // The first row is K1 with 3 pieces, and 3 times 100 gives xpsums 300.
            Assert.Equal(("上衣", 3, 300m), ((string)row["st_type"], (int)row["nums"], (decimal)row["xpsums"]));
        }

        [Fact]
        public void FullyTakenNoticeIsClosedAndFreedWhenItsBillIsDeleted()
        {
            string id = Plan(post: true);
            // Taking the whole notice into a bill sets ov_sure to 1.
            Ok("business.moverz.tztomove.ref", new { id });
            Assert.Equal(1, Notice(id).GetInt32("ov_sure"));
            // Deleting that bill with P1007005 on reopens the notice and resets the taken quantity
            // mvfc_nums to 0.
            WithParam("P1007005", () => Ok("business.move.item.del", new { id = Row("select id from u_move where cz_id=@id", new { id }).GetString("id") }));
            Assert.Equal(0, Notice(id).GetInt32("ov_sure"));
            Assert.Equal(0m, Row("select mvfc_nums from u_form_refsub where code=@id", new { id }).GetDecimal("mvfc_nums"));
        }
    }
}
