/*
 * Tests the reference APIs that turn a notice made by MovePlanTests.Plan into a bill, once for
 * each bill kind chosen by dType. The bill is made either at once or through a queued schedule
 * run. Each test builds its notices with Plan and calls the APIs through Ok or Call. It then
 * checks the outcome by querying the table named by Bills, the shared u_logistics table and the
 * notice row. Queued work only shows up after ScheduleTransHelper.RunPending, so tests that pass
 * filter_schedule_run assert both before and after that call.
 */
using System.Linq;
using Cloud.Public.BusinessLogic.refbill;
using Newtonsoft.Json.Linq;
using Xunit;
using static Transfer.Tests.MovePlanTests;

namespace Transfer.Tests
{
    /// <summary>
    /// Bills from notices, now or queued (issue 6). d_type 0 makes u_move bills, 1 u_msell bills.
    /// </summary>
    public class MoveRefTests : ApiTest
    {
        /// <summary>
        /// Any dType other than 0 maps to u_msell, so the InlineData values 0 and 1 select the two
        /// bill tables.
        /// </summary>
        private static string Bills(int dType) => dType == 0 ? "u_move" : "u_msell";

        /// <summary>
        /// Counts bills whose cz_id links back to the notice, which is how tests tell whether a ref
        /// made a bill: 0 before RunPending and 1 after it.
        /// </summary>
        private static int BillCount(int dType, string plan) =>
            Row("select count(*) n from " + Bills(dType) + " where cz_id=@plan", new { plan }).GetInt32("n");

        [Theory]
        [InlineData("business.moverz.tzfields.ref", "business.moverz.tzdata.ref", 0)]
        [InlineData("business.msellrz.msellfields.ref", "business.msellrz.mselldata.ref", 1)]
        public void FieldsRefNameTheListColumnsAndLineColumns(string fieldsApi, string dataApi, int dType)
        {
            // One notice is enough to give the data list at least one row; First would throw on an
            // empty list.
            Plan(dType, true);
            var fields = Ok(fieldsApi);
            var row = (JObject)Rows(Ok(dataApi, new { pageindex = 1 })).First();
            // fields.Data is JSON text listing the list columns, and every FieldName in it must be
            // a key of the data row, which keeps the two APIs in step.
            Assert.All(JArray.Parse((string)fields.Data), f => Assert.True(row.ContainsKey((string)f["FieldName"])));
            // fields.Fields is a separate collection holding the line columns, and it must include
            // sku_code.
            Assert.Contains(JArray.FromObject(fields.Fields), f => (string)f["FieldName"] == "sku_code");
        }

        [Theory]
        [InlineData("business.moverz.tzdata.ref", 0)]
        [InlineData("business.msellrz.mselldata.ref", 1)]
        public void DataRefListsPostedNoticesNotFullyTaken(string api, int dType)
        {
            // Three notices: one made with the true flag and left alone, one made without the
            // flag, and one made with it that is then taken into a bill; only the first may be
            // listed.
            string open = Plan(dType, true), draft = Plan(dType), taken = Plan(dType, true);
            Ok(dType == 0 ? "business.moverz.tztomove.ref" : "business.msellrz.tztomove.ref", new { id = taken });
            var r = Ok(api, new { pageindex = 1, filter_code = "" });
            var ids = Rows(r).Select(x => (string)x["id"]).ToList();
            Assert.True(ids.Contains(open) && !ids.Contains(draft) && !ids.Contains(taken));
        }

        [Theory]
        [InlineData("business.moverz.tztomove.ref", 0)]
        [InlineData("business.msellrz.tztomove.ref", 1)]
        public void RefMakesBillCopiesLogisticsAndReturnsLines(string api, int dType)
        {
            string id = Plan(dType, true);
            // The logistics row is tied to the notice through code; the join below finds it
            // through the new bill's id, so the ref must have carried it over to the bill.
            Exec("insert into u_logistics(id, code, get_name, exp_number) values(@l, @id, '王', 'SF1')", new { l = NewId(), id });
            var lines = Rows(Ok(api, new { id }));
            // The returned lines carry nums 3 then 1, in that order.
            Assert.Equal(new[] { 3, 1 }, lines.Select(l => (int)l["nums"]));
            Assert.Equal("SF1", Row("select d.exp_number from " + Bills(dType) + " a join u_logistics d on a.id = d.code where a.cz_id=@id", new { id }).GetString("exp_number"));
            Assert.Equal(1, Notice(id).GetInt32("ov_sure"));
        }

        [Theory]
        [InlineData("business.moverz.tztomove.ref", 0)]
        [InlineData("business.msellrz.tztomove.ref", 1)]
        public void ScheduledRefQueuesTaskThatMakesTheBill(string api, int dType)
        {
            string id = Plan(dType, true);
            Exec("insert into u_logistics(id, code, get_name, exp_number) values(@l, @id, '王', 'SF2')", new { l = NewId(), id });
            // With filter_schedule_run the call only queues work: Data is null and no bill exists
            // until RunPending.
            Assert.Null(Ok(api, new { id, filter_schedule_run = true }).Data);
            Assert.Equal(0, BillCount(dType, id));
            // RunPending returns how many queued tasks ran, so at least the one queued above must
            // count.
            Assert.True(ScheduleTransHelper.RunPending() >= 1);
            Assert.Equal(1, BillCount(dType, id));
            Assert.Equal("王 SF2", Row("select concat_ws(' ', d.get_name, d.exp_number) s from " + Bills(dType)
                + " a join u_logistics d on a.id = d.code where a.cz_id=@id", new { id }).GetString("s"));
            // The queue row is found by looking for the notice id inside params; its states must
            // read 1 after the run.
            Assert.Equal(1, Row("select states from s_queue where params like '%' || @id || '%'", new { id }).GetInt32("states"));
        }

        [Fact]
        public void QueuedJobRunTwiceMakesOneBill()
        {
            string id = Plan(0, true);
            // A nonzero backrate makes the totals check meaningful: sum_backmoney 16.00 is
            // consistent with 0.05 × 320.
            Exec("update u_moveplan set backrate = 0.05 where id=@id", new { id });
            // Two queue requests, then RunPending, then a direct call of the task API; after three
            // attempts on one notice exactly one bill must exist.
            Ok("business.moverz.tztomove.ref", new { id, filter_schedule_run = true });
            Ok("business.moverz.tztomove.ref", new { id, filter_schedule_run = true });
            ScheduleTransHelper.RunPending();
            Ok("business.moverz.plan.tomove.task", new { id });
            Assert.Equal(1, BillCount(0, id));
            Assert.Equal("0.8000 16.00", Row("select concat_ws(' ', discount, sum_backmoney) s from u_move where cz_id=@id", new { id }).GetString("s"));
        }

        [Fact]
        public void UnpostedNoticeMakesNoBill()
        {
            string id = Plan(1);
            Ok("business.msellrz.tztomove.ref", new { id, filter_schedule_run = true });
            ScheduleTransHelper.RunPending();
            // Call is used instead of Ok because this ref is expected to fail; the refusal text is
            // matched as a substring of MessageInfo.
            Assert.Contains("未登帐", Call("business.msellrz.tztomove.ref", new { id }).MessageInfo);
            Assert.Equal(0, BillCount(1, id));
        }
    }
}
