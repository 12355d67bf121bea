using codOutlayCodeT.Domain.DTOs;
using codOutlayCodeT.Interface.Service;
using codOutlayCodeT.Repository;
using codOutlayCodeT.Service;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace codOutlayCodeT.Tests
{
    /// <summary>
    /// Add, edit, search, list, read and delete through codOutlayCodeService over codOutlayCodeRepository
    /// on the stand-in. Each test uses codes of its own.
    /// </summary>
    [Collection("StandIn")]
    public class ServiceTests
    {
        /// <summary>
        /// A fresh service and repository for each test, with the provider given by its invariant
        /// name.
        /// </summary>
        private readonly codOutlayCodeService _service = new codOutlayCodeService(new codOutlayCodeRepository(StandIn.ConnectionString, "System.Data.SqlClient"));

        private void Add(string code, int ver, string name = "Name")
        {
            // Every helper insert must report exactly one affected row, and gets level end 99.
            Assert.Equal(1, _service.NewData(new codOutlayCodeDTO { oulOutlayCode = code, codCodeVer = ver, oulOutlayName = name, oulLevelEnd = 99 }));
        }

        [Fact]
        public void NewData_inserts_the_code()
        {
            Add("1101", 110, "Rent");
            Assert.Equal("Rent", _service.SelectAllData().Single(x => x.oulOutlayCode == "1101").oulOutlayName);
            // A second row with the same code and version is refused with a SqlException from the
            // database.
            Assert.Throws<SqlException>(() => _service.NewData(new codOutlayCodeDTO { oulOutlayCode = "1101", codCodeVer = 110 }));
        }

        [Fact]
        public void NewData_refuses_an_empty_or_null_key_with_a_numbered_message_and_takes_no_null_model()
        {
            var e = Assert.Throws<Exception>(() => _service.NewData(new codOutlayCodeDTO { oulOutlayCode = "", codCodeVer = 110 }));
            // An empty code is refused with the numbered message, and no row is written.
            Assert.Equal("1. oulOutlayCode不得為空！", e.Message);
            e = Assert.Throws<Exception>(() => _service.NewData(new codOutlayCodeDTO { codCodeVer = 110 }));
            // A code left null gets the same message.
            Assert.Equal("1. oulOutlayCode不得為空！", e.Message);
            Assert.DoesNotContain(_service.SelectAllData(), x => x.oulOutlayCode == "");
            // A null model returns 0 instead of throwing.
            Assert.Equal(0, _service.NewData(null));
        }

        [Fact]
        public void EditData_changes_the_row_found_by_its_old_key()
        {
            Add("1201", 120, "Old");
            var dto = _service.SelectDataByKeys("1201", 120).Single();
            dto.oulOutlayName = "New";
            dto.oulStopDate = new DateTime(2027, 3, 31);
            // The old code and version locate the row, and the edited DTO carries the new values;
            // level end, read back with the row, stays 99.
            Assert.Equal(1, _service.EditData(dto, "1201", 120));
            var row = _service.SelectDataByKeys("1201", 120).Single();
            Assert.Equal("New", row.oulOutlayName);
            Assert.Equal(new DateTime(2027, 3, 31), row.oulStopDate);
            Assert.Equal(99, row.oulLevelEnd);
        }

        [Fact]
        public void EditData_of_a_missing_row_returns_0_and_needs_the_old_code()
        {
            // Editing a row that does not exist affects 0 rows and does not create it.
            Assert.Equal(0, _service.EditData(new codOutlayCodeDTO { oulOutlayCode = "1299", codCodeVer = 120 }, "1299", 120));
            Assert.Empty(_service.SelectDataByKeys("1299", 120));
            // An empty old code throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => _service.EditData(new codOutlayCodeDTO(), "", 120));
        }

        [Fact]
        public void SelectDataWithSearchByPage_filters_orders_pages_and_counts_every_match()
        {
            Add("1301", 130, "Fuel");
            Add("1302", 130, "Fuel");
            Add("1303", 131, "Fuel");
            Add("1304", 130, "Food");
            int total;
            // Code 130 matches 1301, 1302 and 1303 across both versions, and name Fuel drops 1304;
            // sorted descending, page 0 of size 2 gives 1303 and 1302, while total still counts
            // all 3 matches.
            var page = _service.SelectDataWithSearchByPage(new Dictionary<string, string> { { "oulOutlayCode", "130" }, { "oulOutlayName", "Fuel" } },
                "A.oulOutlayCode DESC", 0, 2, out total).ToList();
            Assert.Equal(3, total);
            Assert.Equal(new[] { "1303", "1302" }, page.Select(x => x.oulOutlayCode));
            // Without an order argument, code 130 and version 130 match 1301, 1302 and 1304; page
            // 1 of size 2 holds only the third, 1304, so pages count from 0.
            page = _service.SelectDataWithSearchByPage(new Dictionary<string, string> { { "oulOutlayCode", "130" }, { "codCodeVer", "130" } }, 1, 2, out total).ToList();
            Assert.Equal(3, total);
            Assert.Equal(new[] { "1304" }, page.Select(x => x.oulOutlayCode));
        }

        [Fact]
        public void SelectDataWithSearchByPage_finds_a_quote_in_a_filter_value()
        {
            Add("1401", 140, "O'Brien");
            int total;
            // Part of a name that contains an apostrophe still finds its row.
            var found = _service.SelectDataWithSearchByPage(new Dictionary<string, string> { { "oulOutlayName", "O'Bri" } }, 0, 10, out total);
            Assert.Equal("1401", found.Single().oulOutlayCode);
        }

        [Fact]
        public void SelectDataWithSearchByPage_refuses_an_order_that_is_not_plain_columns_before_querying()
        {
            int total;
            // A null filter is allowed; an order text carrying a second statement throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => _service.SelectDataWithSearchByPage(null, "oulOutlayCode; DELETE FROM codOutlayCode", 0, 10, out total));
        }

        [Fact]
        public void SelectAllData_lists_every_code()
        {
            Add("1501", 150);
            Add("1501", 151);
            // Both versions of 1501 come back, in version order.
            Assert.Equal(new[] { 150, 151 }, _service.SelectAllData().Where(x => x.oulOutlayCode == "1501").Select(x => x.codCodeVer));
        }

        [Fact]
        public void SelectDataByKeys_reads_one_version()
        {
            Add("1601", 160, "First");
            Add("1601", 161, "Second");
            // The version key picks one row of the two.
            Assert.Equal("Second", _service.SelectDataByKeys("1601", 161).Single().oulOutlayName);
        }

        [Fact]
        public void DeleteDataByKeys_deletes_one_version_and_leaves_the_others()
        {
            Add("1701", 170);
            Add("1701", 171);
            IcodOutlayCodeService service = _service;
            // Deletes through the interface type; one row goes and the 171 version stays.
            Assert.Equal(1, service.DeleteDataByKeys("1701", 170));
            Assert.Empty(_service.SelectDataByKeys("1701", 170));
            Assert.Single(_service.SelectDataByKeys("1701", 171));
        }
    }
}
