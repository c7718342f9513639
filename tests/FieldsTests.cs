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
        private static JArray Fields(CloudDataEntity result)
        {
            return JArray.Parse((string)result.Data);
        }

        private static bool HasWeight(string api, int itemid)
        {
            var result = Ok(api, new { user_menu_power = new { itemid } });
            return Fields(result).Any(f => (int)f["FieldId"] == 190001);
        }

        [Fact]
        public void MoveQueryFieldsKeepWeightOnlyForListedMenuWithP1022005()
        {
            SetParam("P1022005", true);
            Assert.True(HasWeight("business.move.qfields.get", 1022005));
            Assert.False(HasWeight("business.move.qfields.get", 3001018));
            SetParam("P1022005", false);
            Assert.False(HasWeight("business.move.qfields.get", 1022005));
        }
    }
}
