// Stand-in for the maker's ToolsFun library, which no registry serves: the yearly serial number
// that codOutlayCodeT01.getSystemNo draws.
using System.Data.SqlClient;

namespace ToolsFun
{
    public static class MsDbFun
    {
        /// <summary>
        /// On the caller's connection and transaction, raises pYear's number in pTable by pInc,
        /// starting the year's row where there is none, and returns the new number. The project
        /// passes false for pFlag, which this stand-in does not read.
        /// </summary>
        public static int GetDbTableYearInc(string pTable, string pYearField, int pYear, string pNoField, int pInc, bool pFlag,
            ref SqlConnection pConn, ref SqlTransaction pTrans)
        {
            string where = " WHERE " + pYearField + " = @Year";
            if (Run("UPDATE " + pTable + " SET " + pNoField + " = " + pNoField + " + @Inc" + where, pYear, pInc, pConn, pTrans).ExecuteNonQuery() == 0)
            {
                Run("INSERT INTO " + pTable + " (" + pYearField + ", " + pNoField + ") VALUES (@Year, @Inc)", pYear, pInc, pConn, pTrans).ExecuteNonQuery();
            }
            return System.Convert.ToInt32(Run("SELECT " + pNoField + " FROM " + pTable + where, pYear, pInc, pConn, pTrans).ExecuteScalar());
        }

        private static SqlCommand Run(string pSQL, int pYear, int pInc, SqlConnection pConn, SqlTransaction pTrans)
        {
            var cmd = new SqlCommand(pSQL, pConn, pTrans);
            cmd.Parameters.Add(new SqlParameter("@Year", pYear));
            cmd.Parameters.Add(new SqlParameter("@Inc", pInc));
            return cmd;
        }
    }
}
