/*
 * Reads outlay codes from the codOutlayCode table in SQL Server and turns them into dropdown
 * items. getSystemNo opens its own connection and transaction to take the next number from
 * ToolsFun.MsDbFun.GetDbTableYearInc for one year. The query methods build parameterized SELECT
 * text and run it through DataBaseExt.SelectQueryData, which gets no connection string from this
 * class. The four kind queries differ only in their code prefix filter within one code version.
 * The two list builders call the level query and the CDCGBCE query, HTML-encode each row through
 * HttpContext.Current.Server, and so need a live ASP.NET request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data;

using System.Data.SqlClient;
using ToolsFun;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Web;
using System.Data.Sql;
using System.Windows.Forms;
using System.Web.UI;
using MyLibrary;
using System.Web.Security;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.WebControls;
using codOutlayCodeT.BAT;


namespace codOutlayCodeT.DAT
{
    public  class codOutlayCodeT01
    {
        /// <summary>
        /// 取得 SystemNo
        /// </summary>
        /// <param name="tmpDefault_Year"></param>
        /// <param name="tmpConnectionTxt"></param>
        /// <returns></returns>
        public Int32 getSystemNo(Int32 tmpDefault_Year, string tmpConnectionTxt)
        {
            Int32 result = 0;

            SqlConnection Conn;
            SqlTransaction SqlTrans = null;

            Conn = new SqlConnection(tmpConnectionTxt);  //#@開啟連線

            Conn.Open();
            // The helper below gets this connection and transaction by ref, so reading and raising
            // the counter happen inside this one transaction; Commit is what makes the new number
            // permanent.
            SqlTrans = Conn.BeginTransaction();  //***交易開始***

            try
            {

                string strSystemNo;
                int intSystemNo;

                //得到編碼序號
                strSystemNo = ToolsFun.MsDbFun.GetDbTableYearInc("actWay", "acwYear", tmpDefault_Year, "acwNo", 1, false, ref Conn, ref SqlTrans).ToString();
                // int.Parse throws a FormatException for non-numeric text or an OverflowException
                // outside Int32 range, and either skips the Commit.
                intSystemNo = int.Parse(strSystemNo);


                // The commit comes before result is set, so a non-zero result is only returned
                // after the number is committed.
                SqlTrans.Commit();
                result = intSystemNo;
            }
            catch (Exception)
            {
                // A bare throw rethrows with the original stack trace; the finally block still
                // closes the connection.
                throw;
            }
            finally   //例外發生也會執行Finally裡面的程式碼
            {
                Conn.Close();   //@#關閉連線
            }

            return result;
        }


        /// <summary>
        /// 取得原始的工作年度資料(kind=1)
        /// </summary>
        /// <returns></returns>
        public DataTable getOulayDataForKind1(int codCodeVer)
        {
            // The outer query wraps the {0} subquery, keeps codes starting with 28 in the given
            // version, and gives the final order: code ascending, then version descending. Rows
            // with a NULL code fail LIKE and drop out.
            string SQL = @" SELECT TOP 100 PERCENT
    *
  FROM
(
    --#region ↓↓ 原始 SQL ↓↓ ------------------------------------------------------------------------------------------------
    {0}
    --#endregion ↑↑ ---------------------------------------------------------------------------------------------------------
) A
 WHERE 1 = 1
   AND A.oulOutlayCode  LIKE '28%'  
   AND A.codCodeVer = @codCodeVer 

 ORDER BY A.oulOutlayCode,A.codCodeVer  DESC ";

            // TOP 100 PERCENT is what lets SQL Server accept an ORDER BY inside a derived table,
            // but that inner order does not decide the output; only the outer ORDER BY does.
            string strSql1 =
@"SELECT TOP 100 PERCENT *
    FROM codOutlayCode A
    WHERE 1 = 1
    ORDER BY   A.oulOutlayCode ,A.codCodeVer       
";

            // The template has no braces apart from {0}, so string.Format only puts the inner
            // query in place and does not throw.
            SQL = string.Format(SQL, strSql1);


            // The version goes in as a parameter, not as text spliced into the SQL.
            SqlParameter[] Params = {   
                                         new SqlParameter("@codCodeVer",codCodeVer) 
                                      };



            DataTable result = DataBaseExt.SelectQueryData(SQL, Params);
            return result;

        }


        /// <summary>
        /// 取得原始的工作年度資料(kind=2)
        /// </summary>
        /// <returns></returns>
        public DataTable getOulayDataForKind2(int codCodeVer)
        {
            // Same shape as the kind 1 query, but it keeps codes that start with 72.
            string SQL = @" SELECT TOP 100 PERCENT
    *
  FROM
(
    --#region ↓↓ 原始 SQL ↓↓ ------------------------------------------------------------------------------------------------
    {0}
    --#endregion ↑↑ ---------------------------------------------------------------------------------------------------------
) A
 WHERE 1 = 1
   AND A.oulOutlayCode  LIKE '72%'  
   AND A.codCodeVer = @codCodeVer 

 ORDER BY A.oulOutlayCode,A.codCodeVer  DESC ";

            string strSql1 =
@"SELECT TOP 100 PERCENT *
    FROM codOutlayCode A
    WHERE 1 = 1
    ORDER BY   A.oulOutlayCode ,A.codCodeVer       
";

            SQL = string.Format(SQL, strSql1);


            SqlParameter[] Params = {   
                                         new SqlParameter("@codCodeVer",codCodeVer) 
                                      };



            DataTable result = DataBaseExt.SelectQueryData(SQL, Params);
            return result;

        }


        /// <summary>
        /// 取得原始的工作年度資料(kind=NotKind1or2)
        /// </summary>
        /// <returns></returns>
        public DataTable getOulayDataForKindNot12(int codCodeVer)
        {
            // Keeps codes that start with neither 72 nor 28; a NULL code makes NOT LIKE unknown,
            // so such rows drop out here as well.
            string SQL = @" SELECT TOP 100 PERCENT
    *
  FROM
(
    --#region ↓↓ 原始 SQL ↓↓ ------------------------------------------------------------------------------------------------
    {0}
    --#endregion ↑↑ ---------------------------------------------------------------------------------------------------------
) A
 WHERE 1 = 1
   AND A.oulOutlayCode NOT LIKE '72%'   
   AND A.oulOutlayCode NOT LIKE '28%'  
   AND A.codCodeVer = @codCodeVer   

 ORDER BY A.oulOutlayCode,A.codCodeVer  DESC ";

            string strSql1 =
@"SELECT TOP 100 PERCENT *
    FROM codOutlayCode A
    WHERE 1 = 1
    ORDER BY   A.oulOutlayCode ,A.codCodeVer       
";

            SQL = string.Format(SQL, strSql1);


            SqlParameter[] Params = {   
                                         new SqlParameter("@codCodeVer",codCodeVer) 
                                      };



            DataTable result = DataBaseExt.SelectQueryData(SQL, Params);
            return result;

        }

        /// <summary>
        /// 取得原始的工作年度資料(kind=NotAll)
        /// </summary>
        /// <returns></returns>
        public DataTable getOulayDataForKindNotALL(int codCodeVer)
        {
            // No prefix filter, so every code in the given version comes back.
            string SQL = @" SELECT TOP 100 PERCENT
    *
  FROM
(
    --#region ↓↓ 原始 SQL ↓↓ ------------------------------------------------------------------------------------------------
    {0}
    --#endregion ↑↑ ---------------------------------------------------------------------------------------------------------
) A
 WHERE 1 = 1
   AND A.codCodeVer = @codCodeVer 

 ORDER BY A.oulOutlayCode,A.codCodeVer  DESC ";

            string strSql1 =
@"SELECT TOP 100 PERCENT *
    FROM codOutlayCode A
    WHERE 1 = 1
    ORDER BY   A.oulOutlayCode ,A.codCodeVer       
";

            SQL = string.Format(SQL, strSql1);


            SqlParameter[] Params = {   
                                         new SqlParameter("@codCodeVer",codCodeVer) 
                                      };



            DataTable result = DataBaseExt.SelectQueryData(SQL, Params);
            return result;

        }
        

        /// <summary>
        /// getOulayDataForLeveL2Down
        /// tmpoulLevelEnd==99  只能選最底層
        /// 或者  tmpoulLevelEnd==2~4  只能選開始為10~99
        /// </summary>
        /// <param name="codCodeVer"></param>
        /// <param name="tmpoulOutlayCode"></param>
        /// <param name="oulLevelEnd"></param>
        /// <returns></returns>
        public DataTable getOulayDataForLeveL2Down(int codCodeVer, string tmpoulOutlayCode, int oulLevelEnd)
        {
            // The code filter compares against the first two characters of the passed code, so
            // 72301 gives the pattern 72%, which matches 722 and 72302; the '%' added to A's code
            // is just a literal character on the matched side. The subquery reads the passed
            // code's own level, and rows with a lower level are dropped. For a passed code at
            // level 3 with oulLevelEnd 2, level-2 rows go and levels 3 and up stay. If the passed
            // code has no row in this version, the subquery is NULL, the NOT stays unknown, and no
            // row is returned.
            string SQL = @" 
SELECT 
--SUBSTRING('72',1,2)+'%' ,
* 
from 
codOutlayCode A
WHERE 1=1
AND   A.codCodeVer=@codCodeVer
AND   A.oulOutlayCode+'%' LIKE  SUBSTRING(@oulOutlayCode,1,2)+'%'
--AND   A.oulLevelEnd =99
--AND   A.oulLevelEnd >=2

AND   A.oulLevelEnd >= @oulLevelEnd  -- 最底層(傳99)或者2到4層
AND NOT   
   --不可以選上層，但可以選跟自己同樣二級別下的最底層 如72301 可以選72302 或者 722 但是不可以選 723
( SELECT TOP 1 oulLevelEnd   as BoulLevelEnd from  codOutlayCode B WHERE 
   B.oulOutlayCode= @oulOutlayCode
   AND
   B.codCodeVer=@codCodeVer  
                                      
)  > A.oulLevelEnd

 ORDER BY A.oulOutlayCode,A.codCodeVer  DESC ";

            SqlParameter[] Params = {   
                                         new SqlParameter("@codCodeVer",codCodeVer) ,
                                         new SqlParameter("@oulOutlayCode",tmpoulOutlayCode) ,
                                         new SqlParameter("@oulLevelEnd",oulLevelEnd) 

                                      };

            DataTable result = DataBaseExt.SelectQueryData(SQL, Params);
            return result;

        }


        /// <summary>
        /// getOulayDataFor_CDCGBCE
        /// 用途別
        /// </summary>
        /// <param name="tmptsbOutlayCode"></param>
        /// <param name="accDepCode"></param>
        /// <param name="codCodeVer"></param>
        /// <returns></returns>
        public DataTable getOulayDataFor_CDCGBCE(string tmptsbOutlayCode,string accDepCode, int codCodeVer)
        {
            // Joins leaf account codes (accChildCnt NULL or at most 0) to outlay codes of the same
            // version, or of any version when accCodeVer is 0, where either code is a prefix of
            // the other or accOutlayCode is empty. DISTINCT merges the duplicates when several
            // account rows match one outlay code. The stop-date bound is the first day of next
            // month minus one day, which is the last day of the current month at midnight. The
            // final OR keeps leaf outlay codes only: oulChildCnt at most 0, or, when it is NULL,
            // no other code in the version starts with this code.
            string SQL = @" 
SELECT  DISTINCT  

--LTRIM(STR(A.codCodeVer))+':'+A.oulOutlayCode as Code, A.oulOutlayCode+ '   '+ A.oulOutlayName as Name  

 A.oulOutlayCode as oulOutlayCode
,A.oulOutlayName as oulOutlayName


FROM actAccCode W JOIN codOutlayCode A ON IsNull(W.accChildCnt,0)<=0 
And (W.accCodeVer=0 or W.accCodeVer=A.codCodeVer) 
AND (W.accOutlayCode='' or W.accOutlayCode Like A.oulOutlayCode+'%' Or A.oulOutlayCode Like W.accOutlayCode +'%') 

WHERE ( 
--A.codCodeVer=104 
A.codCodeVer=@codCodeVer 
AND (
     --使用者登打用途別日期可能切到隔年去打，但是瀏覽時日期卻是當天造成用途別會撈取不到
    --ISNULL( A.oulCreateDate,'')<=      ( DATEADD(day, -1, convert(datetime,(convert(char(7),dateadd(month,1,getdate()),111)+'/1'))))                        --'2015/07/31' 
    --AND 
    ( ISNULL(A.oulStopFlag,'')<>'1' OR A.oulStopDate>     (DATEADD(day, -1, convert(datetime,(convert(char(7),dateadd(month,1,getdate()),111)+'/1'))))  )
 )  

AND (A.oulOutlayCode Like @OutlayCode ) 
                                  --經費單位
AND (W.accDepCode='' OR W.accDepCode = @accDepCode)) AND (A.oulChildCnt<=0  
               OR  
         (A.oulChildCnt IS NULL AND  
           ISNULL((SELECT COUNT(*) FROM codOutlayCode  Z  
           WHERE(ISNULL(Z.codCodeVer, A.codCodeVer) = ISNULL(A.codCodeVer, Z.codCodeVer))  
           AND  ISNULL(Z.oulOutlayCode,'') LIKE ISNULL(A.oulOutlayCode,'')+'%'  
           ),1)<=1)  
       )  
 Order By   1  ";


            // @OutlayCode is used as a LIKE pattern. A code starting with 04 or 0251 is widened to
            // that prefix, so 0412 becomes 04%. Any other code is used as it is and matches only
            // itself unless it holds wildcard characters. A null code throws here.
            if (tmptsbOutlayCode.StartsWith("04"))
                tmptsbOutlayCode = "04%";
            else if (tmptsbOutlayCode.StartsWith("0251"))
                tmptsbOutlayCode = "0251%";

            SqlParameter[] Params = {   
                                         new SqlParameter("@OutlayCode",tmptsbOutlayCode) ,
                                         new SqlParameter("@accDepCode",accDepCode) ,
                                         new SqlParameter("@codCodeVer",codCodeVer)
                                     };

            // "Order By 1" sorts by the first selected column, oulOutlayCode.
            DataTable result = DataBaseExt.SelectQueryData(SQL, Params);
            return result;

        }



        /// <summary>
        /// One dropdown entry: IText is the encoded "code name" label, IValue is the encoded code,
        /// and IsCannSelect marks whether the entry may be picked.
        /// </summary>
        public class DDLOutlayCodeItem
        {
            public string IText { get; set; }
            public string IValue { get; set; }

            /// <summary>
            /// 是否可以選
            /// </summary>
            public bool IsCannSelect { get; set; }
        }


        /// <summary>
        /// tmpYear is passed as the code version of the level query. When the query returns no
        /// rows, the method gives null, not an empty list, so callers must check for null. Each
        /// item can be picked only when its level is 99.
        /// </summary>
        public List<DDLOutlayCodeItem> getoulayJSONStringbyoutlayCode(string tmptsbOutlayCode,int tmpYear,int tmpoulLevelEnd)
        {
            DataTable tmpdt = new DataTable();
            List<DDLOutlayCodeItem> tmpDDLOutlayCodeItemList = new List<DDLOutlayCodeItem>();

            tmpdt = getOulayDataForLeveL2Down(tmpYear,tmptsbOutlayCode, tmpoulLevelEnd);

            if (tmpdt.Rows.Count > 0)
            {
                foreach (DataRow dr in tmpdt.Rows)
                {
                    // HttpContext.Current is null outside an ASP.NET request, so this line throws
                    // if the method is called from a background thread or a plain test.
                    HttpServerUtility u = HttpContext.Current.Server;

                    // Values are HTML-encoded so that code or name text placed in page markup is
                    // not read as HTML; IValue and the code part of IText come from the same
                    // column.
                    string tmpiValue = u.HtmlEncode(dr["oulOutlayCode"].ToString()); //原本<code>

                    string tmpOutlayCode = u.HtmlEncode(dr["oulOutlayCode"].ToString());
                    string tmpOutlayName = u.HtmlEncode(dr["oulOutlayName"].ToString());
                    string tmpLevelEnd = u.HtmlEncode(dr["oulLevelEnd"].ToString());
                    

                    string tmpiText = tmpOutlayCode + " " + tmpOutlayName;//原本<code> <name>

                    DDLOutlayCodeItem tmpuDDLOutlayCodeItem = new DDLOutlayCodeItem();
                    tmpuDDLOutlayCodeItem.IText = tmpiText;
                    tmpuDDLOutlayCodeItem.IValue = tmpiValue;
                    // The level is compared as text after encoding, which leaves "99" unchanged;
                    // level 99 gives true, and any other level, for example 3, gives false.
                    if(tmpLevelEnd.Equals("99"))
                        tmpuDDLOutlayCodeItem.IsCannSelect = true;
                    else
                        tmpuDDLOutlayCodeItem.IsCannSelect = false;
                    
                    tmpDDLOutlayCodeItemList.Add(tmpuDDLOutlayCodeItem);

                }

               return tmpDDLOutlayCodeItemList;
            }
            else
            {
                // An empty result gives null here, unlike the list filled above.
                return null;
            }
        }

        /// <summary>
        /// getoulayJSONStringbyoutlayCode_For_CDGBCE
        /// 用途別
        /// </summary>
        /// <param name="tmptsbOutlayCode"></param>
        /// <param name="accDepCode"></param>
        /// <param name="codCodeVer"></param>
        /// <returns></returns>
        public List<DDLOutlayCodeItem> getoulayJSONStringbyoutlayCode_For_CDGBCE(string tmptsbOutlayCode, string accDepCode, int codCodeVer)
        {
            // The CDCGBCE query only returns leaf codes, and each item is marked selectable
            // without looking at its level; as above, no rows gives null.
            DataTable tmpdt = new DataTable();
            List<DDLOutlayCodeItem> tmpDDLOutlayCodeItemList = new List<DDLOutlayCodeItem>();
            tmpdt = getOulayDataFor_CDCGBCE(tmptsbOutlayCode, accDepCode, codCodeVer);

            if (tmpdt.Rows.Count > 0)
            {
                foreach (DataRow dr in tmpdt.Rows)
                {
                    // Needs a current HTTP request for the same reason as the other list builder.
                    HttpServerUtility u = HttpContext.Current.Server;

                    string tmpiValue = u.HtmlEncode(dr["oulOutlayCode"].ToString()); //原本<code>
                    string tmpOutlayCode = u.HtmlEncode(dr["oulOutlayCode"].ToString());
                    string tmpOutlayName = u.HtmlEncode(dr["oulOutlayName"].ToString());

                    string tmpiText = tmpOutlayCode + " " + tmpOutlayName;//原本<code> <name>

                    DDLOutlayCodeItem tmpuDDLOutlayCodeItem = new DDLOutlayCodeItem();
                    tmpuDDLOutlayCodeItem.IText = tmpiText;
                    tmpuDDLOutlayCodeItem.IValue = tmpiValue;
                    // Every row is selectable here, unlike the level-based flag in
                    // getoulayJSONStringbyoutlayCode.
                    tmpuDDLOutlayCodeItem.IsCannSelect = true;

                    tmpDDLOutlayCodeItemList.Add(tmpuDDLOutlayCodeItem);

                }

                return tmpDDLOutlayCodeItemList;
            }
            else
            {
                return null;
            }
        }



    }
}
