using AutoMapper;
using codOutlayCodeT.Interface.AutoMapperProfile;
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Web;
using Xunit;

namespace codOutlayCodeT.Tests
{
    /// <summary>
    /// Plays the host once for all tests: starts the SQL Server stand-in on the configured port
    /// and registers the AutoMapper profile.
    /// </summary>
    public class StandIn : IDisposable
    {
        public static readonly string ConnectionString = ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString;
        private readonly Process _server;

        public StandIn()
        {
            string port = new SqlConnectionStringBuilder(ConnectionString).DataSource.Split(',')[1];
            _server = Process.Start(new ProcessStartInfo("mono", "SqlServer.exe " + port + " schema.sql")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            _server.StandardOutput.ReadLine();
            Mapper.Initialize(cfg => cfg.AddProfile<codOutlayCodeProfile>());
        }

        /// <summary>
        /// The web host's request, whose Server the drop-downs read.
        /// </summary>
        public static void SetHttpContext()
        {
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
        }

        public void Dispose()
        {
            _server.Kill();
        }
    }

    [CollectionDefinition("StandIn")]
    public class StandInCollection : ICollectionFixture<StandIn>
    {
    }
}
