/*
 * Supplies the SQL text the generic ADO base repository uses to read, insert, update and delete
 * rows of the codOutlayCode table, keyed by oulOutlayCode together with codCodeVer. Parameters are
 * named after their columns with an @ prefix. Select, update and delete filter on both key
 * parameters, and a NULL parameter drops its condition.
 */
using System;
using codOutlayCodeT.Interface;
using codOutlayCodeT.Domain;
using codOutlayCodeT.Interface.Repository;
using MyLibrary;

namespace codOutlayCodeT.Repository
{
    public class codOutlayCodeRepository : Core.Repository.GenericADORepository<codOutlayCode>, IDisposable, IcodOutlayCodeRepository //I인터페이스 상속받기
    {

        /// <summary>
        /// Passes the connection string and provider name unchanged to the base repository.
        /// </summary>
        public codOutlayCodeRepository(string pConnectionString, string pProviderName)
            : base(pConnectionString, pProviderName)
        {

        }

        #region 추상 메소드 구현

        protected override string SelectSQL()
        {
            #region SQL문
            // The 1 = 1 lets every filter begin with AND. For example, oulOutlayCode 'A1' with
            // codCodeVer NULL returns every version of A1, ordered by code and then version.
            string strSQL = @"
SELECT TOP 100 PERCENT *
    FROM codOutlayCode A
    WHERE 1 = 1
    --AND (A.{@Key} = @{@Key} OR {@Key} IS NULL)
	AND (A.oulOutlayCode = @oulOutlayCode OR @oulOutlayCode IS NULL)
AND (A.codCodeVer = @codCodeVer OR @codCodeVer IS NULL)

    ORDER BY  A.oulOutlayCode ,A.codCodeVer             --A.{@Key}
";
            #endregion

            return strSQL;
        }

        protected override string SelectAnySQL(string pSELECT, string pWHERE, string pORDER)
        {
            #region SQL문
            string strSQL = @"
SELECT TOP 100 PERCENT *
    FROM codOutlayCode A
    WHERE 1 = 1
    ORDER BY   A.oulOutlayCode ,A.codCodeVer       
";
            #endregion

            // This unfiltered base query goes to SelectExtension together with the caller's
            // select, where and order fragments.
            return strSQL.SelectExtension(pSELECT, pWHERE, pORDER);
        }

        protected override string InsertSQL()
        {
            #region SQL문
            // Each of the 20 columns takes the parameter of the same name, so every value must be
            // bound under its column's name.
            string strSQL = @"
INSERT INTO codOutlayCode
    ( codCodeVer,
oulOutlayCode,
oulOutlayName,
oulLevel,
oulLevelEnd,
oulAccKind,
oulCodeKind,
oulCodeFinal,
oulMapMainCode,
oulMapPlanCode,
oulMapWorkCode,
oulCheckNo,
oulAliasNo,
oulAliasName,
oulCreateDate,
oulStopFlag,
oulStopDate,
oulChildCnt,
oulAbateKind,
oulCategory
)
VALUES
    (@codCodeVer,
@oulOutlayCode,
@oulOutlayName,
@oulLevel,
@oulLevelEnd,
@oulAccKind,
@oulCodeKind,
@oulCodeFinal,
@oulMapMainCode,
@oulMapPlanCode,
@oulMapWorkCode,
@oulCheckNo,
@oulAliasNo,
@oulAliasName,
@oulCreateDate,
@oulStopFlag,
@oulStopDate,
@oulChildCnt,
@oulAbateKind,
@oulCategory
)
";
            #endregion

            return strSQL;
        }


        protected override string DeleteSQL(string pWHERE)
        {
            #region SQL문
            // If both key parameters are NULL, the filter matches every row in the table.
            string strSQL = @"
DELETE A
    FROM codOutlayCode A
    WHERE 1 = 1
	AND (A.oulOutlayCode = @oulOutlayCode OR @oulOutlayCode IS NULL)
AND (A.codCodeVer = @codCodeVer OR @codCodeVer IS NULL)

";
            #endregion

            return strSQL.DeleteSqlExtension(pWHERE);
        }


        protected override string UpdateSQL(string pSET, string pWHERE)
        {
            #region SQL문
            // Key columns are set from the same parameters the WHERE matches on, so a matched row
            // keeps its keys. A NULL key parameter matches every row and sets that key column to
            // NULL.
            string strSQL = @"
UPDATE A
    SET codCodeVer = @codCodeVer,
oulOutlayCode = @oulOutlayCode,
oulOutlayName = @oulOutlayName,
oulLevel = @oulLevel,
oulLevelEnd = @oulLevelEnd,
oulAccKind = @oulAccKind,
oulCodeKind = @oulCodeKind,
oulCodeFinal = @oulCodeFinal,
oulMapMainCode = @oulMapMainCode,
oulMapPlanCode = @oulMapPlanCode,
oulMapWorkCode = @oulMapWorkCode,
oulCheckNo = @oulCheckNo,
oulAliasNo = @oulAliasNo,
oulAliasName = @oulAliasName,
oulCreateDate = @oulCreateDate,
oulStopFlag = @oulStopFlag,
oulStopDate = @oulStopDate,
oulChildCnt = @oulChildCnt,
oulAbateKind = @oulAbateKind,
oulCategory = @oulCategory

    FROM codOutlayCode A
    WHERE 1 = 1
	AND (A.oulOutlayCode = @oulOutlayCode OR @oulOutlayCode IS NULL)
AND (A.codCodeVer = @codCodeVer OR @codCodeVer IS NULL)

";
            #endregion

            // The caller's SET and WHERE fragments go to UpdateSqlExtension with this statement.
            return strSQL.UpdateSqlExtension(pSET, pWHERE);
        }
        #endregion


    }
}
