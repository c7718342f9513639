/*
 * Exercises receiving by box: scanning received counts into box lines, filling boxes from their
 * packed counts, confirming boxes, posting the receipt, and generating difference bills for what
 * was not received. Helpers insert a posted transfer bill from D1 to D2, and boxes for it,
 * straight into the tables. The tests then call the business.moveboxget and business.selboxget
 * APIs and read u_tmbox, u_tmboxsub, u_move and u_outindentset back. Each test builds its own bill
 * and boxes. Parameters P1002024 and P1002038 are shared across the run and are only turned on
 * inside WithParam.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cloud.Public;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Transfer.Tests
{
    /// <summary>
    /// Receiving by box and difference bills (issue 7, BLMoveBoxGet).
    /// </summary>
    public class MoveBoxGetTests : MoveApiTest
    {
        private const string Api = "business.moveboxget.";

        // a transfer bill D1 -> D2 (posted unless sure = 0): K1 3 and K2 2 at 90 / 45
        private static string Bill(int sure = 1)
        {
            string id = N();
            // The id also serves as the code. The sure argument sets both chk_sure and sure, so
            // Bill(0) is an unposted draft. sum_nums 5 matches the 3 + 2 pieces on the lines.
            Exec(@"insert into u_move(id, code, setdepot_id, depot_id, setmerchant_id, merchant_id, sum_nums, chk_sure, sure, sure_date)
values(@id, @id, 'D1', 'D2', 'M1', 'M1', 5, @sure, @sure, now());
insert into u_movestyle(id, code, style_id, nums) values(@id, @id, 'S1', 5);
insert into u_movesub(id, code, style_code, clothing_id, nums, x_price, discount, s_price, j_cost)
values(@s1, @id, @id, 'K1', 3, 90, 0.5, 45, 50), (@s2, @id, @id, 'K2', 2, 90, 0.5, 45, 50);", new { id, sure, s1 = N(), s2 = N() });
            return id;
        }

        // a box of bill czId packing K1 3 and K2 2
        private static string Box(string czId, int dType = 0)
        {
            string id = N();
            // The box is tied to bill czId with box number 001 and d_type dType, and znums 5
            // equals its packed lines. d_type 10 is used further down for a merged bill.
            Exec(@"insert into u_tmbox(id, code, cz_id, cz_code, d_type, sellbox, depot_id, znums) values(@id, @id, @czId, @czId, @dType, '001', 'D2', 5);
insert into u_tmboxsub(id, box_id, clothing_id, nums) values(@s1, @id, 'K1', 3), (@s2, @id, 'K2', 2);", new { id, czId, dType, s1 = N(), s2 = N() });
            return id;
        }

        private static int Got(string box, string clothing)
        {
            // Reads the received count of one item in one box straight from the line.
            return Row("select get_nums from u_tmboxsub where box_id=@box and clothing_id=@clothing", new { box, clothing }).GetInt32("get_nums");
        }

        private static CloudDataEntity Scan(string bill, string box, string clothing, int nums, int form_type = 0)
        {
            // sellbox 001 matches the box number that Box sets. form_type 10 is passed when
            // scanning a merged bill.
            return Call(Api + "sub.getnums.add", new { cz_id = bill, form_type, box_id = box, clothing_id = clothing, nums, sellbox = "001" });
        }

        private static DbObject BoxRow(string box)
        {
            return Row("select * from u_tmbox where id=@box", new { box });
        }

        [Fact]
        public void PageGetListsPostedBillsWithTheQueryColumns()
        {
            string bill = Bill();
            Box(bill);
            // The page is filtered with filter_get_sure 0, and the new bill is picked out by id
            // among any others in the shared database.
            JObject row = JArray.Parse((string)Ok(Api + "data.page.get", new { pageindex = 1, filter_get_sure = "0" }).Data)
                .Cast<JObject>().Single(o => (string)o["id"] == bill);
            // Every field from query.fields.get must appear as a key of the page row.
            Assert.All(JArray.Parse((string)Ok(Api + "query.fields.get").Data), f => Assert.True(row.ContainsKey((string)f["FieldName"])));
            // Expected: one box, 5 pieces shipped, and the sender and receiver depot names from
            // the seed data.
            Assert.Equal("1 5 总仓 一号店", string.Join(" ", new[] { "z_box_nums", "fcfs_nums", "setdepot_name", "depot_name" }.Select(c => row[c])));
            Ok(Api + "box.sure.get", new { id = bill });
            // After the receipt is posted, the bill no longer appears under filter_get_sure 0.
            Assert.DoesNotContain(bill, Ok(Api + "data.page.get", new { pageindex = 1, filter_get_sure = "0" }).Data as string);
        }

        [Fact]
        public void GetnumsEditSetsTheTypedCountOnlyWithP1002024()
        {
            string bill = Bill(), box = Box(bill);
            // The edit targets the K1 line by its row id and sets its count to 2.
            var args = new { cz_id = bill, form_type = 0, box_id = box, nums = 2,
                id = Row("select id from u_tmboxsub where box_id=@box and clothing_id='K1'", new { box }).GetString("id") };
            Ok(Api + "sub.getnums.edit", args);
            // Without P1002024 the call still succeeds, but the count stays 0.
            Assert.Equal(0, Got(box, "K1"));
            WithParam("P1002024", () => Ok(Api + "sub.getnums.edit", args));
            Assert.Equal(2, Got(box, "K1"));
            // The box header's get_nums follows the line and becomes 2.
            Assert.Equal(2, BoxRow(box).GetInt32("get_nums"));
        }

        [Fact]
        public void GetnumsAddAddsScansAndRefusesPastThePackedCount()
        {
            string bill = Bill(), box = Box(bill);
            // Data echoes the accepted count. After 2 of the 3 packed K1, a scan of 1 reaches 3
            // and passes. The next scan of 1 is refused because 3 + 1 exceeds the packed 3.
            Assert.Equal("{\"nums\":2}", Scan(bill, box, "K1", 2).Data);
            Assert.Equal(0, Scan(bill, box, "K1", 1).Code);
            Assert.Equal("超出当前箱装箱数量，装箱数量【3】已收货【3】本次扫描【1】！", Scan(bill, box, "K1", 1).MessageInfo);
            // A negative scan that would take K2 below zero received is refused.
            Assert.Equal("收货数量不允许小于【0】！", Scan(bill, box, "K2", -1).MessageInfo);
            // With the K2 line removed, scanning K2 is refused as not present in the box's detail.
            Exec("delete from u_tmboxsub where box_id=@box and clothing_id='K2'", new { box });
            Assert.Equal("商品条码在明细中不存在，箱号【001】！", Scan(bill, box, "K2", 1).MessageInfo);
            // Under P1002024 the same scan adds a K2 line with packed 0 and received 1, and Tag
            // comes back as 1.
            WithParam("P1002024", () =>
            {
                CloudDataEntity r = Scan(bill, box, "K2", 1);
                JObject line = JObject.Parse((string)r.Data);
                Assert.Equal("1 ST00101L 0 1", string.Join(" ", r.Tag, line["sku_code"], line["nums"], line["get_nums"]));
            });
        }

        [Fact]
        public void ConcurrentScansOfOneItemAreAllCounted()
        {
            string bill = Bill(), box = Box(bill);
            Action twoScansAtOnce = () =>
            {
                Task[] scans;
                using (DbBase db = Db())
                {
                    // 另一会话锁住明细行，两次扫描都在等锁时才放开
                    db.BeginTransaction();
                    // Updating the row to itself changes nothing but holds its row lock until
                    // Commit.
                    db.Execute("update u_tmboxsub set nums = nums where box_id=@box and clothing_id='K1'", new { box });
                    scans = new[] { Task.Run(() => Scan(bill, box, "K1", 1)), Task.Run(() => Scan(bill, box, "K1", 1)) };
                    // Waits up to 10 seconds until exactly two sessions in this database are
                    // waiting on a lock, so both scans are blocked. The check runs on its own
                    // connection, which is not waiting.
                    Assert.True(SpinWait.SpinUntil(() => Row(@"select count(*) n from pg_stat_activity
where wait_event_type = 'Lock' and datname = current_database()").GetInt32("n") == 2, 10000));
                    db.Commit();
                }
                // The scans finish only after the lock is released. Their results are not checked,
                // only the final count.
                Task.WaitAll(scans);
            };
            twoScansAtOnce();
            // Two scans of 1 each give 2, so neither increment was lost while they waited on the
            // same row.
            Assert.Equal(2, Got(box, "K1"));
            WithParam("P1002024", twoScansAtOnce);
            // The same pair under P1002024 adds 2 more and reaches 4, which is past the 3 packed.
            Assert.Equal(4, Got(box, "K1"));
        }

        [Fact]
        public void SubboxNumsGetFillsTheCurrentBox()
        {
            string bill = Bill(), box = Box(bill), other = Box(bill);
            // Only the named box is filled to its packed counts, K1 3 and K2 2; the second box of
            // the same bill keeps 0.
            Ok(Api + "subbox.nums.get", new { box_id = box, code = bill });
            Assert.Equal(new[] { 3, 2, 0 }, new[] { Got(box, "K1"), Got(box, "K2"), Got(other, "K1") });
            Assert.Equal("admin", BoxRow(box).GetString("get_user"));
        }

        [Fact]
        public void SubboxAllGetFillsEveryBoxOfTheBill()
        {
            string bill = Bill(), box = Box(bill), other = Box(bill);
            // Naming one box still fills every box of the bill, including the other one.
            Ok(Api + "subbox.all.get", new { box_id = box, code = bill });
            Assert.Equal(new[] { 3, 2 }, new[] { Got(box, "K1"), Got(other, "K2") });
        }

        [Fact]
        public void GetsureSetConfirmsTheBoxOnce()
        {
            string box = Box(Bill());
            Ok("business.selboxget.item.getsure.set", new { id = box });
            Assert.Equal("已确认", BoxRow(box).GetString("get_sure_name"));
            // A second confirmation of the same box is refused.
            Assert.Equal("装箱单已确认，不允许此操作！", Fail("business.selboxget.item.getsure.set", new { id = box }));
        }

        [Fact]
        public void BoxOperationsAreRefusedForAMissingUnpostedOrReceivedBill()
        {
            string draft = Bill(0), received = Bill(), box = Box(received);
            // A code that matches no bill is refused.
            Assert.Equal("单据不存在，不允许此操作！", Fail(Api + "subbox.nums.get", new { box_id = box, code = N() }));
            // Bill(0) is unposted, so filling its box is refused.
            Assert.Equal("单据没有登帐，不允许此操作！", Fail(Api + "subbox.all.get", new { box_id = Box(draft), code = draft }));
            Ok(Api + "box.sure.get", new { id = received });
            // Once the bill has been received, confirming its box is refused.
            Assert.Equal("单据已收货，不允许此操作！", Fail("business.selboxget.item.getsure.set", new { id = box }));
        }

        [Fact]
        public void BoxsubClearUndoesCountsAndIsRefusedOnceReceived()
        {
            string bill = Bill(), box = Box(bill);
            // The box is filled and confirmed first, so the clear has counts and a flag to undo.
            Ok(Api + "subbox.nums.get", new { box_id = box, code = bill });
            Ok("business.selboxget.item.getsure.set", new { id = box });
            Ok(Api + "boxsub.clear", new { id = box });
            // Clearing zeroes the line count, the box's get_nums and its get_sure flag.
            Assert.Equal(new[] { 0, 0, 0 }, new[] { Got(box, "K1"), BoxRow(box).GetInt32("get_nums"), BoxRow(box).GetInt32("get_sure") });
            Ok(Api + "box.sure.get", new { id = bill });
            // After the bill's receipt is posted, the clear is refused.
            Assert.Equal("发货单已审核，不允许此操作！", Fail(Api + "boxsub.clear", new { id = box }));
        }

        [Fact]
        public void ChksureGetRefusesUnconfirmedBoxesWithP1002038()
        {
            string bill = Bill(), box = Box(bill);
            // Without P1002038 the check passes even though the box is unconfirmed.
            Ok(Api + "box.chksure.get", new { id = bill });
            WithParam("P1002038", () =>
            {
                Assert.Equal("参数控制，存在未确认的箱，不允许收货！", Fail(Api + "box.chksure.get", new { id = bill }));
                Ok("business.selboxget.item.getsure.set", new { id = box });
                Ok(Api + "box.chksure.get", new { id = bill });
            });
        }

        [Fact]
        public void SureGetPostsTheReceipt()
        {
            string bill = Bill();
            // The date and comment arguments are stored on the bill with the receipt.
            Ok(Api + "box.sure.get", new { id = bill, date = "2026-03-05", comment = "收" });
            DbObject b = Row("select * from u_move where id=@bill", new { bill });
            Assert.Equal("1 1 admin 收", string.Join(" ", new[] { "getchk_sure", "get_sure", "getsure_operator", "get_comment" }.Select(b.GetString)));
            // The receipt date comes from the date argument.
            Assert.Equal(new DateTime(2026, 3, 5), b.GetDateTime("getsure_date"));
        }

        [Fact]
        public void SellCynumsAddMakesOneDifferenceBill()
        {
            string bill = Bill(), box = Box(bill);
            // Filling gives K1 3 and K2 2. The scan of -1 below leaves K1 at 2 received of 3, a
            // difference of 1.
            Ok(Api + "subbox.nums.get", new { box_id = box, code = bill });
            Scan(bill, box, "K1", -1);
            // Refused while the receipt is not yet posted.
            Assert.Equal("单据没有收货，不允许此操作！", Fail(Api + "sell.cynums.add", new { id = bill }));
            Ok(Api + "box.sure.get", new { id = bill });
            // Data returns the new difference bill's code.
            string code = (string)Ok(Api + "sell.cynums.add", new { id = bill }).Data;
            // Joins the difference bill with its item line and style line, with the box created
            // under it (cz_id is the difference bill's id), and with that box's line.
            DbObject o = Row(@"select o.*, s.clothing_id, s.nums, st.nums st_nums, b.cz_code box_code, bs.nums box_nums from u_outindentset o
join u_outindentsetsub s on s.code = o.id join u_outindentsetstyle st on st.id = s.style_code
join u_tmbox b on b.cz_id = o.id join u_tmboxsub bs on bs.box_id = b.id where o.code=@code", new { code });
            Assert.StartsWith("CY", code);
            // One K1 piece at 90 gives xpsums 90.00, and at 45 it gives spsums 45.00. The new box
            // carries the new code as cz_code and holds 1 piece.
            Assert.Equal(bill + " 1 90.00 45.00 K1 1 1 " + code + " 1", string.Join(" ", new[] { "cz_id", "znums", "xpsums", "spsums",
                "clothing_id", "nums", "st_nums", "box_code", "box_nums" }.Select(o.GetString)));
            // The original box records the difference bill's id in cy_id.
            Assert.Equal(o.GetString("id"), BoxRow(box).GetString("cy_id"));
            // A second call for the same bill is refused.
            Assert.Equal("已经生成过退货发货差异单据，不允许此操作！", Fail(Api + "sell.cynums.add", new { id = bill }));
        }

        [Fact]
        public void SelljhCynumsAddMakesADifferenceBillForAMergedBill()
        {
            string bill = Bill(), jh = N();
            // A posted merged bill jh whose only member is the transfer bill.
            Exec(@"insert into u_movejh(id, code, setdepot_id, depot_id, sure) values(@jh, @jh, 'D1', 'D2', 1);
insert into u_movejhsub(id, code, move_id) values(@jh, @jh, @bill);", new { jh, bill });
            string box = Box(jh, 10);
            Ok(Api + "subbox.all.get", new { box_id = box, code = jh });
            // Filling gives K2 2. Scanning -2 with form_type 10 brings it to 0, a difference of 2.
            Assert.Equal(0, Scan(jh, box, "K2", -2, 10).Code);
            Ok(Api + "box.sure.get", new { id = jh });
            // Receiving the merged bill also marks its member transfer bill as received.
            Assert.Equal(1, Row("select get_sure from u_move where id=@bill", new { bill }).GetInt32("get_sure"));
            Ok(Api + "selljh.cynums.add", new { id = jh });
            DbObject o = Row("select o.*, (select count(*) from u_tmbox where cz_id = o.id) boxes from u_outindentset o where cz_id=@jh", new { jh });
            // The 2 K2 pieces at 45 give spsums 90.00, and one box is created for the difference
            // bill.
            Assert.Equal("2 90.00 1", string.Join(" ", o.GetString("znums"), o.GetString("spsums"), o.GetString("boxes")));
        }
    }
}
