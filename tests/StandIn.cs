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
    /// Plays the web host once for all tests: reads the connection string from Web.config, starts
    /// the SQL Server stand-in on its port and registers the AutoMapper profile.
    /// </summary>
    public class StandIn : IDisposable
    {
        public static string ConnectionString { get; private set; }
        private readonly Process _server;

        public StandIn()
        {
            SetHttpContext();
            ConnectionString = ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString;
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
        /// The web host's request, whose Server the drop-downs read. Like an ASP.NET host it marks
        /// the domain as hosted at this folder, where Mono's web configuration then finds Web.config.
        /// </summary>
        public static void SetHttpContext()
        {
            AppDomain.CurrentDomain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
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
