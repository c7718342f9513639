/*
 * Checks which columns the field-list and cross-report definition APIs return, depending on the
 * calling menu id, the caller's menu powers and system parameter P1022005. Helpers call each API
 * through Ok, parse the JSON string in Data, and pick out field ids or group field names. The
 * tests then assert that cost, weight, price or style-attribute columns are present or absent.
 * Tests that depend on P1022005 either wrap their calls in WithParam or set it off first, because
 * the parameter row is shared by every test in the run.
 */
using System.Linq;
using Cloud.Public;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Transfer.Tests
{
    /// <summary>
    /// Field lists and report definitions (issue 2).
    /// </summary>
    public class FieldsTests : ApiTest
    {
        private static JArray Fields(string api, object args = null)
        {
            return JArray.Parse((string)Ok(api, args).Data);
        }

        private static bool HasWeight(string api, int itemid)
        {
            // True when the field list for menu itemid, passed inside user_menu_power, contains
            // field id 190001.
            return Fields(api, new { user_menu_power = new { itemid } }).Any(f => (int)f["FieldId"] == 190001);
        }

        private static JObject Report(string api, int menu, object args)
        {
            // The menu id goes to the dispatcher as the calling menu, and the report definition
            // comes back as a JSON object string in Data.
            return JObject.Parse((string)Ok(api, args, menu).Data);
        }

        private static string[] GroupFields(JObject report)
        {
            // Returns the Field names of group_fields in their order, for example tb.j_cost.
            return report["group_fields"].Select(f => (string)f["Field"]).ToArray();
        }

        [Fact]
        public void MoveQueryFieldsKeepWeightOnlyForListedMenuWithP1022005()
        {
            WithParam("P1022005", () =>
            {
                // With P1022005 on, menu 1022005 keeps field 190001 and menu 3001018 does not.
                Assert.True(HasWeight("business.move.qfields.get", 1022005));
                Assert.False(HasWeight("business.move.qfields.get", 3001018));
            });
            // Outside WithParam the parameter is back to 0, so the same menu no longer gets the
            // field.
            Assert.False(HasWeight("business.move.qfields.get", 1022005));
        }

        [Fact]
        public void MoveSellQueryFieldsKeepWeightByMenuAlone()
        {
            // Set off explicitly so that the result cannot come from the parameter: the movesell
            // list keeps the field for menu 2001008 and drops it for 1022006 on the menu alone.
            SetParam("P1022005", false);
            Assert.True(HasWeight("business.movesell.qfields.get", 2001008));
            Assert.False(HasWeight("business.movesell.qfields.get", 1022006));
        }

        [Fact]
        public void PlainFieldListsComeBack()
        {
            Assert.Contains(Fields("business.moveplan.qfields.get"), f => (string)f["FieldName"] == "dfcynums");
            Assert.Contains(Fields("business.moveboxget.query.fields.get"), f => (string)f["FieldName"] == "z_box_nums");
            var detail = Fields("business.move.patchseachbilldetail.filter");
            // The detail filter list has exactly 13 entries, and only the last one is checked for
            // a SUM summary.
            Assert.Equal(13, detail.Count);
            Assert.Equal("SUM", (string)detail.Last()["Summary"]);
        }

        [Fact]
        public void MoveCrossFieldsFollowMenuPowerAndParameters()
        {
            WithParam("P1022005", () =>
            {
                // Menu 1022003, with byViewcost and filter_styleattr_visible "1", yields cost,
                // weight and style-attribute group columns, sizes as the cross column, and nums as
                // the first summary.
                var report = Report("business.move.sub.movefields.get", 1022003,
                    new { user_menu_power = new { byViewcost = true }, filter_styleattr_visible = "1" });
                string[] fields = GroupFields(report);
                Assert.Contains("tb.j_cost", fields);
                Assert.Contains("tb.st_weight", fields);
                Assert.Contains("tb.st_pitch", fields);
                Assert.Equal("tb.sizeid", (string)report["cross_fields"][0]["Field"]);
                Assert.Equal("tb.nums", (string)report["summany_fields"][0]["Field"]);
                Assert.Equal("Query", (string)report["report_query"]);

                // Menu 3001018 with no powers and no filter gets none of the three columns, even
                // with P1022005 on.
                fields = GroupFields(Report("business.move.sub.movefields.get", 3001018, new { }));
                Assert.DoesNotContain("tb.j_cost", fields);
                Assert.DoesNotContain("tb.st_weight", fields);
                Assert.DoesNotContain("tb.st_pitch", fields);
            });
        }

        [Fact]
        public void MovePlanCrossFieldsShowCostOnlyWithPower()
        {
            // The notice report adds tb.jhsums only when byViewcost is passed; both calls use menu
            // 0.
            var report = Report("business.move.sub.moveplanfields.get", 0, new { user_menu_power = new { byViewcost = true } });
            Assert.Contains("tb.jhsums", GroupFields(report));
            Assert.Equal("tb.sizeid", (string)report["cross_fields"][0]["Field"]);
            Assert.DoesNotContain("tb.jhsums", GroupFields(Report("business.move.sub.moveplanfields.get", 0, new { })));
        }

        [Fact]
        public void MsellCrossFieldsDependOnMenu()
        {
            // P1022005 is off, so the differences below come only from menus and powers, and
            // weight stays out of the menu 1022003 list.
            SetParam("P1022005", false);
            var priced = new { user_menu_power = new { byViewpirce = true } };
            // On menu 1022006, tb.get_discount appears only with the byViewpirce power.
            Assert.Contains("tb.get_discount", GroupFields(Report("business.move.sub.msellfields.get", 1022006, priced)));
            Assert.DoesNotContain("tb.get_discount", GroupFields(Report("business.move.sub.msellfields.get", 1022006, new { })));
            Assert.Contains("tb.getspsums", GroupFields(Report("business.move.sub.msellfields.get", 2001009, priced)));
            string[] plain = GroupFields(Report("business.move.sub.msellfields.get", 1022003, new { }));
            Assert.Contains("tb.spsums", plain);
            Assert.DoesNotContain("tb.st_weight", plain);
            var report = Report("business.move.sub.msellfields.get", 1022005, new { });
            Assert.Equal("tb.nums", (string)report["summany_fields"][0]["Field"]);
            var notice = Report("business.move.sub.msellfields.get", 1022005, priced)["group_fields"];
            // With price power on menu 1022005, the tb.getspsums group field carries Summany 1.
            Assert.Equal(1, (int)notice.Single(f => (string)f["Field"] == "tb.getspsums")["Summany"]);
        }

        [Fact]
        public void EmptyRequiredParameterIsError301()
        {
            // Calling business.move.style.get without an id returns code 301 and a message about
            // the empty id.
            CloudDataEntity result = Call("business.move.style.get", new { });
            Assert.Equal(301, result.Code);
            Assert.Equal("id不能为空！", result.MessageInfo);
        }
    }
}
