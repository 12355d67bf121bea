using codOutlayCodeT.Biz;
using codOutlayCodeT.Domain.DTOs;
using codOutlayCodeT.Repository;
using codOutlayCodeT.Service;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace codOutlayCodeT.Tests
{
    /// <summary>
    /// System numbers, kind lists and drop-downs through codOutlayCodeTBase01 on the stand-in,
    /// each on a code version of its own.
    /// </summary>
    [Collection("StandIn")]
    public class BizTests
    {
        private readonly codOutlayCodeTBase01 _biz = new codOutlayCodeTBase01();
        private readonly codOutlayCodeService _service = new codOutlayCodeService(new codOutlayCodeRepository(StandIn.ConnectionString, "System.Data.SqlClient"));

        public BizTests()
        {
            // xUnit builds a new instance for each test, so the request context is set again
            // before every test.
            StandIn.SetHttpContext();
        }

        /// <summary>
        /// childCnt defaults to 0; passing null stores a row with no child count, which the
        /// department test needs.
        /// </summary>
        private void Add(string code, int ver, int levelEnd, string name = "Name", int? childCnt = 0, string stopFlag = null, DateTime? stopDate = null)
        {
            _service.NewData(new codOutlayCodeDTO { oulOutlayCode = code, codCodeVer = ver, oulOutlayName = name, oulLevelEnd = levelEnd,
                oulChildCnt = childCnt, oulStopFlag = stopFlag, oulStopDate = stopDate });
        }

        private static string[] Codes(DataTable table)
        {
            // Keeps the table's row order, so the asserts below also check ordering.
            return table.Rows.Cast<DataRow>().Select(r => (string)r["oulOutlayCode"]).ToArray();
        }

        [Fact]
        public void getSystemNo_draws_one_more_each_call_apart_for_each_year()
        {
            // The first draw for a year gives 1 and each later draw adds 1; 2031 keeps a counter
            // of its own.
            Assert.Equal(1, _biz.getSystemNo(2030, StandIn.ConnectionString));
            Assert.Equal(2, _biz.getSystemNo(2030, StandIn.ConnectionString));
            Assert.Equal(1, _biz.getSystemNo(2031, StandIn.ConnectionString));
        }

        [Fact]
        public void getOulayDataForKind_lists_split_one_code_version()
        {
            Add("2801", 201, 99);
            Add("7201", 201, 99);
            Add("1101", 201, 99);
            Add("2802", 202, 99);
            // 2801 is expected only in kind 1, 7201 only in kind 2 and 1101 only among the others;
            // 2802 sits on version 202 and must appear in no list.
            Assert.Equal(new[] { "2801" }, Codes(_biz.getOulayDataForKind1(201)));
            Assert.Equal(new[] { "7201" }, Codes(_biz.getOulayDataForKind2(201)));
            Assert.Equal(new[] { "1101" }, Codes(_biz.getOulayDataForKindNot12(201)));
            // NotALL lists all three version-201 codes in ascending code order.
            Assert.Equal(new[] { "1101", "2801", "7201" }, Codes(_biz.getOulayDataForKindNotALL(201)));
        }

        [Fact]
        public void getoulayJSONStringbyoutlayCode_lists_the_codes_under_a_code_html_encoded()
        {
            Add("72", 301, 1);
            Add("723", 301, 3, "Travel");
            Add("72301", 301, 99, "Train & <Bus>");
            Add("72401", 301, 99, "Taxi");
            Add("28301", 301, 99);
            // The expected list is 723 itself followed by 72301 and 72401; 72 and 28301 are left
            // out.
            var items = _biz.getoulayJSONStringbyoutlayCode("723", 301, 2);
            Assert.Equal(new[] { "723", "72301", "72401" }, items.Select(x => x.IValue));
            // IText is the code, a space and the HTML-encoded name, so &, < and > come back as
            // entities.
            Assert.Equal("72301 Train &amp; &lt;Bus&gt;", items[1].IText);
            // Only the level-99 rows are selectable; the level-3 parent is not.
            Assert.Equal(new[] { false, true, true }, items.Select(x => x.IsCannSelect));
            // A version with no rows gives null, not an empty list.
            Assert.Null(_biz.getoulayJSONStringbyoutlayCode("723", 302, 2));
        }

        [Fact]
        public void getoulayJSONStringbyoutlayCode_For_CDGBCE_lists_the_department_leaf_codes()
        {
            DateTime thisMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            Add("04", 401, 1, childCnt: 3);
            Add("0401", 401, 99, "Paper");
            // 0402 stops on the last day of this month and is expected to drop out; 0403 stops on
            // the first day of next month and stays.
            Add("0402", 401, 99, "Ink", stopFlag: "1", stopDate: thisMonth.AddMonths(1).AddDays(-1));
            Add("0403", 401, 99, "Toner", stopFlag: "1", stopDate: thisMonth.AddMonths(1));
            // A null child count still lets 0404 be listed.
            Add("0404", 401, 99, "Pens", childCnt: null);
            Add("0501", 401, 99, "Phone");
            // Maps department D1 to code 04 on version 401, and D2 to 0501 on version 0.
            foreach (object[] map in new[] { new object[] { "D1", 401, "04" }, new object[] { "D2", 0, "0501" } })
            {
                using (var conn = new SqlConnection(StandIn.ConnectionString))
                using (var cmd = new SqlCommand("INSERT INTO actAccCode (accDepCode, accCodeVer, accOutlayCode, accChildCnt) VALUES (@dep, @ver, @code, 0)", conn))
                {
                    cmd.Parameters.Add(new SqlParameter("@dep", map[0]));
                    cmd.Parameters.Add(new SqlParameter("@ver", map[1]));
                    cmd.Parameters.Add(new SqlParameter("@code", map[2]));
                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }
            var items = _biz.getoulayJSONStringbyoutlayCode_For_CDGBCE("04123", "D1", 401);
            // Expected are the leaves under 04; the parent 04, the stopped 0402 and 0501 outside
            // the prefix are left out.
            Assert.Equal(new[] { "0401", "0403", "0404" }, items.Select(x => x.IValue));
            Assert.Equal("0401 Paper", items[0].IText);
            Assert.True(items.All(x => x.IsCannSelect));
            Assert.Equal("0501", _biz.getoulayJSONStringbyoutlayCode_For_CDGBCE("0501", "D2", 401).Single().IValue);
            // D1 maps only to 04, so asking it for 0501 gives null.
            Assert.Null(_biz.getoulayJSONStringbyoutlayCode_For_CDGBCE("0501", "D1", 401));
        }
    }
}
