using AutoMapper;
using codOutlayCodeT.Biz;
using codOutlayCodeT.Domain.DTOs;
using codOutlayCodeT.Interface.AutoMapperProfile;
using codOutlayCodeT.Interface.Service;
using codOutlayCodeT.Repository;
using codOutlayCodeT.Service;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Web;

namespace codOutlayCodeT.Example
{
    /// <summary>
    /// Plays the web host of codOutlayCodeT and runs each job once on the SQL Server stand-in,
    /// which the README's command starts before it.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // As an ASP.NET host: the domain is hosted at this folder, whose Web.config holds the
            // connection string; the request has an HttpContext; the profile is registered at start.
            AppDomain.CurrentDomain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
            Mapper.Initialize(cfg => cfg.AddProfile<codOutlayCodeProfile>());
            string connectionString = ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString;

            var service = new codOutlayCodeService(new codOutlayCodeRepository(connectionString, "System.Data.SqlClient"));
            var biz = new codOutlayCodeTBase01();

            int added = 0;
            foreach (var dto in new[]
            {
                Code("28", 1, 1, "Revenue"), Code("2801", 99, 0, "Sales"), Code("72", 1, 1, "Cost"), Code("723", 3, 2, "Travel"),
                Code("72301", 99, 0, "Train & <Bus>"), Code("72302", 99, 0, "Taxi"), Code("0401", 99, 0, "Paper"), Code("2801", 99, 0, "Sales", 110),
            })
            {
                added += service.NewData(dto);
            }
            var stopped = Code("0402", 99, 0, "Ink");
            stopped.oulStopFlag = "1";
            stopped.oulStopDate = DateTime.Today.AddMonths(-1);
            added += service.NewData(stopped);
            Console.WriteLine("NewData: " + added + " codes added");
            using (var conn = new SqlConnection(connectionString))
            using (var cmd = new SqlCommand("INSERT INTO actAccCode (accDepCode, accCodeVer, accOutlayCode, accChildCnt) VALUES (@dep, @ver, @code, 0)", conn))
            {
                cmd.Parameters.Add(new SqlParameter("@dep", "D1"));
                cmd.Parameters.Add(new SqlParameter("@ver", 109));
                cmd.Parameters.Add(new SqlParameter("@code", "04"));
                conn.Open();
                Console.WriteLine("    department D1 mapped to 04: " + cmd.ExecuteNonQuery() + " row");
            }

            var taxi = service.SelectDataByKeys("72302", 109).Single();
            taxi.oulOutlayName = "Taxi fares";
            Console.WriteLine("EditData 72302: " + service.EditData(taxi, "72302", 109) + ", name now " + service.SelectDataByKeys("72302", 109).Single().oulOutlayName);

            int total;
            var page = service.SelectDataWithSearchByPage(new Dictionary<string, string> { { "oulOutlayCode", "72" } }, "A.oulOutlayCode DESC", 0, 2, out total);
            Console.WriteLine("SelectDataWithSearchByPage code like 72, page 1 of 2 rows: " + string.Join(", ", page.Select(x => x.oulOutlayCode)) + " of " + total);
            try
            {
                service.SelectDataWithSearchByPage(null, "1; DROP TABLE codOutlayCode", 0, 2, out total);
            }
            catch (ArgumentException e)
            {
                Console.WriteLine("    an order that is not plain columns: " + e.GetType().Name);
            }

            Console.WriteLine("SelectAllData: " + string.Join(", ", service.SelectAllData().Select(x => x.oulOutlayCode + "/" + x.codCodeVer)));
            Console.WriteLine("SelectDataByKeys 72301/109: " + service.SelectDataByKeys("72301", 109).Single().oulOutlayName);
            IcodOutlayCodeService deleting = service;
            Console.WriteLine("DeleteDataByKeys 2801/110: " + deleting.DeleteDataByKeys("2801", 110) + ", versions of 2801 left: "
                + string.Join(", ", service.SelectAllData().Where(x => x.oulOutlayCode == "2801").Select(x => x.codCodeVer)));

            Console.WriteLine("getSystemNo 2026: " + biz.getSystemNo(2026, connectionString) + ", then " + biz.getSystemNo(2026, connectionString)
                + "; 2027: " + biz.getSystemNo(2027, connectionString));
            Console.WriteLine("kind 1: " + Codes(biz.getOulayDataForKind1(109)) + "; kind 2: " + Codes(biz.getOulayDataForKind2(109))
                + "; neither: " + Codes(biz.getOulayDataForKindNot12(109)) + "; all: " + Codes(biz.getOulayDataForKindNotALL(109)));
            Console.WriteLine("drop-down under 723: " + string.Join(" | ", biz.getoulayJSONStringbyoutlayCode("723", 109, 2).Select(x => x.IText + (x.IsCannSelect ? " (selectable)" : ""))));
            Console.WriteLine("usage codes of D1 for 04: " + string.Join(" | ", biz.getoulayJSONStringbyoutlayCode_For_CDGBCE("04", "D1", 109).Select(x => x.IText)));
        }

        private static codOutlayCodeDTO Code(string code, int levelEnd, int childCnt, string name, int ver = 109)
        {
            return new codOutlayCodeDTO { oulOutlayCode = code, codCodeVer = ver, oulOutlayName = name, oulLevelEnd = levelEnd, oulChildCnt = childCnt };
        }

        private static string Codes(DataTable table)
        {
            return string.Join(", ", table.Rows.Cast<DataRow>().Select(r => r["oulOutlayCode"]));
        }
    }
}
