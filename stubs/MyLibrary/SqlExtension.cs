// Stand-in for the maker's MyLibrary, which no registry serves: the SQL string extensions the
// repository calls. An empty or null argument leaves the SQL as it is.
using System;
using System.Text.RegularExpressions;

namespace MyLibrary
{
    public static class SqlExtension
    {
        /// <summary>
        /// pSELECT replaces the select list, pWHERE (starting with AND) joins the conditions before
        /// the last ORDER BY, pORDER replaces the ORDER BY list.
        /// </summary>
        public static string SelectExtension(this string pSQL, string pSELECT, string pWHERE, string pORDER)
        {
            if (!string.IsNullOrEmpty(pSELECT))
            {
                pSQL = Regex.Replace(pSQL, @"(?<=^\s*SELECT\s+(TOP\s+\d+\s+PERCENT\s+)?).*?(?=\s+FROM\b)", m => pSELECT,
                    RegexOptions.IgnoreCase | RegexOptions.Singleline);
            }
            int order = pSQL.LastIndexOf("ORDER BY", StringComparison.OrdinalIgnoreCase);
            if (!string.IsNullOrEmpty(pWHERE))
            {
                pSQL = order < 0 ? pSQL + Environment.NewLine + pWHERE : pSQL.Insert(order, pWHERE + Environment.NewLine);
                order = pSQL.LastIndexOf("ORDER BY", StringComparison.OrdinalIgnoreCase);
            }
            if (!string.IsNullOrEmpty(pORDER))
            {
                pSQL = (order < 0 ? pSQL + Environment.NewLine + "ORDER BY" : pSQL.Substring(0, order + 8)) + " " + pORDER;
            }
            return pSQL;
        }

        public static string DeleteSqlExtension(this string pSQL, string pWHERE)
        {
            return string.IsNullOrEmpty(pWHERE) ? pSQL : pSQL + Environment.NewLine + pWHERE;
        }

        /// <summary>
        /// pSET joins the SET list before its FROM, pWHERE joins the conditions.
        /// </summary>
        public static string UpdateSqlExtension(this string pSQL, string pSET, string pWHERE)
        {
            if (!string.IsNullOrEmpty(pSET))
            {
                pSQL = pSQL.Insert(pSQL.LastIndexOf("FROM", StringComparison.OrdinalIgnoreCase), ", " + pSET + Environment.NewLine);
            }
            return pSQL.DeleteSqlExtension(pWHERE);
        }
    }
}
