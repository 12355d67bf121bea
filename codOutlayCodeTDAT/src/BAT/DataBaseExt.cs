using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace codOutlayCodeT.BAT
{
    public static class DataBaseExt
    {
        /// <summary>
        /// Runs pSQL with pParams on the connection string named DefaultConnection in the
        /// configuration's connectionStrings (web.config on the site) and returns the rows.
        /// </summary>
        public static DataTable SelectQueryData(string pSQL, SqlParameter[] pParams)
        {
            var result = new DataTable();
            using (var conn = new SqlConnection(ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString))
            using (var adapter = new SqlDataAdapter(pSQL, conn))
            {
                adapter.SelectCommand.Parameters.AddRange(pParams);
                adapter.Fill(result);
            }
            return result;
        }
    }
}
