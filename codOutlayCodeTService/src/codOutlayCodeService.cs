/*
 * Service layer for outlay code records keyed by an outlay code plus a code version. It validates
 * DTOs, maps them to domain entities with AutoMapper and passes them to the injected repository
 * for insert, update, delete and lookup. Writes run inside a TransactionScope, and the validation
 * step opens its own nested scope, which joins the caller's ambient transaction. A validation
 * exception therefore stops the write before anything is committed. Searches turn a dictionary of
 * column/value pairs into a LIKE filter string, check the ORDER BY text against a pattern, load
 * the matches and page them in memory before mapping back to DTOs.
 */
namespace codOutlayCodeT.Service
{
    using codOutlayCodeT.Domain;
    using codOutlayCodeT.Domain.DTOs;
    using codOutlayCodeT.Interface.Repository;
    using codOutlayCodeT.Interface.Service;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Transactions;

    /// <summary>
    /// Implements the service interface by delegating all data access to one repository. It keeps
    /// no other state, so its only dependency is the repository given at construction.
    /// </summary>
    public class codOutlayCodeService : IcodOutlayCodeService
    {
        /// <summary>
        /// Assigned once in the constructor; every read and write in this class goes through this
        /// repository.
        /// </summary>
        private IcodOutlayCodeRepository _codOutlayCodeRepository;
        public codOutlayCodeService(
            IcodOutlayCodeRepository codOutlayCodeRepository)
        {
            _codOutlayCodeRepository = codOutlayCodeRepository;
        }

        /// <summary>
        /// 新增
        /// </summary>
        /// <param name="pDataModel">DataModel</param>
        /// <returns></returns>
        public int NewData(codOutlayCodeDTO pDataModel)
        {
            // The repository call runs inside this scope; if Complete is not reached, disposing
            // the scope rolls the insert back.
            using (TransactionScope ts = new TransactionScope())
            {
                // Stays 0 when pDataModel is null, so a null input returns 0 and inserts nothing,
                // yet the scope still completes.
                int intNum = 0;

                try
                {
                    if (pDataModel != null)
                    {
                        // Runs before mapping so invalid input throws before any row is written;
                        // its nested scope joins this transaction.
                        this.CheckDataBeforeSave(pDataModel);

                        // The DTO is mapped to a new domain entity, and only that entity reaches
                        // the repository.
                        var codOutlayCode = AutoMapper.Mapper.Map<codOutlayCode>(pDataModel);
                        // The repository's return value is added to the count that is returned, so
                        // the result is whatever InsertData reports.
                        intNum = intNum + _codOutlayCodeRepository.InsertData(codOutlayCode);

                        // Currently has an empty body, so this call adds no checks after the
                        // insert.
                        this.CheckDataAfterSave(pDataModel);
                    }

                    // Marks the transaction to commit when the using block disposes the scope; any
                    // earlier exception skips this and the work is rolled back.
                    ts.Complete();
                }
                catch (Exception)
                {
                    // A bare throw rethrows with the original stack trace; the scope is disposed
                    // uncommitted on the way out.
                    throw;
                }

                return intNum;
            }
        }
        /// <summary>
        /// 編輯
        /// </summary>
        /// <param name="pDataModel">DataModel</param>
        /// <param name="poulOutlayCodeOld">PKOld</param>
        /// <param name="pcodCodeVerOld">PKOld</param>
        /// <returns></returns>
        public int EditData(codOutlayCodeDTO pDataModel, string poulOutlayCodeOld, int pcodCodeVerOld)
        {
            // The lookup of the old row and the update share this scope, so both commit or roll
            // back together.
            using (TransactionScope ts = new TransactionScope())
            {
                int intNum = 0;

                try
                {
                    // The old keys locate the row to change, which lets the DTO carry different
                    // key values from the stored row.
                    if (string.IsNullOrEmpty(poulOutlayCodeOld))
                    {
                        throw new ArgumentNullException("poulOutlayCodeOld");
                    }
                    if (string.IsNullOrEmpty(pcodCodeVerOld.ToString()))
                    {
                        throw new ArgumentNullException("pcodCodeVerOld");
                    }

                    // 1. 先 select Old 資料
                    var getOldData = _codOutlayCodeRepository.SelectData(new codOutlayCode()
                    {
                        oulOutlayCode = poulOutlayCodeOld,
                        codCodeVer = pcodCodeVerOld
                    }).FirstOrDefault();

                    // If either the DTO or the stored row is missing, no update happens and 0 is
                    // returned, but the scope still completes.
                    if (pDataModel != null && getOldData != null)
                    {
                        this.CheckDataBeforeSave(pDataModel);

                        // 2. 把資料 Mapper To Old物件
                        AutoMapper.Mapper.Map<codOutlayCodeDTO, codOutlayCode>(pDataModel, getOldData);

                        // 3. 把Old物件資料 Update
                        intNum = intNum + _codOutlayCodeRepository.UpdateData(getOldData);

                        // Empty body at present, so nothing is checked after the update.
                        this.CheckDataAfterSave(pDataModel);
                    }

                    // Commits the update together with any work from the nested validation scope.
                    ts.Complete();
                }
                catch (Exception)
                {
                    throw;
                }

                return intNum;
            }
        }
        /// <summary>
        /// CheckDataBeforeSave
        /// </summary>
        /// <param name="pDataModel">DataModel</param>
        public void CheckDataBeforeSave(codOutlayCodeDTO pDataModel)
        {
            // Uses the default Required option, so when called from NewData or EditData this joins
            // their ambient transaction instead of starting a separate one.
            using (TransactionScope ts = new TransactionScope())
            {
                try
                {
                    // Error messages are collected and thrown together as one exception rather
                    // than failing on the first problem.
                    string strError = string.Empty;
                    // Numbers each message; the first error is prefixed "1." and each further one
                    // is appended after a newline with the next number.
                    var intErrorCount = 1;

                    #region Check Value
            // pDataModel is dereferenced without a null check; NewData and EditData only call this
            // after checking it is not null.
            if (string.IsNullOrEmpty(pDataModel.oulOutlayCode))
            {
                strError = strError + (!string.IsNullOrEmpty(strError) ? Environment.NewLine : string.Empty) + string.Format("{0}. oulOutlayCode不得為空！", intErrorCount.ToString()); 
                intErrorCount++;
            }
            if (string.IsNullOrEmpty(pDataModel.codCodeVer.ToString()))
            {
                strError = strError + (!string.IsNullOrEmpty(strError) ? Environment.NewLine : string.Empty) + string.Format("{0}. codCodeVer不得為空！", intErrorCount.ToString()); 
                intErrorCount++;
            }
                    #endregion

                    // Any collected message aborts the save, and the exception text lists every
                    // failed rule.
                    if (!string.IsNullOrEmpty(strError))
                    {
                        throw new Exception(strError);
                    }

                    // Reached only when validation passed; completing an inner scope alone does
                    // not commit the outer transaction.
                    ts.Complete();
                }
                catch (Exception)
                {
                    // Rethrows so the caller's scope is also left uncompleted and rolls back.
                    throw;
                }
            }
        }
        /// <summary>
        /// CheckDataAfterSave
        /// </summary>
        /// <param name="pDataModel">DataModel</param>
        public void CheckDataAfterSave(codOutlayCodeDTO pDataModel)
        {

        }

        /// <summary>
        /// 透過CustomSearch查詢
        /// <para>Key值：填入Domain/codOutlayCode的屬性名稱</para>
        /// <para>Value值：填入要查詢的值</para>
        /// </summary>
        /// <param name="pSearchValue">查詢條件Dictionary(Key：欄位名稱；Value：查詢值)</param>
        /// <param name="pORDER">排序條件；例如："SampleColumn01 ASC, SampleColumn02 DESC"</param>
        /// <param name="pPageIndex">目前所在頁數</param>
        /// <param name="pPageSize">每頁資料總數</param>
        /// <param name="pTotalCount">(Output)總共有幾筆資料</param>
        /// <returns>codOutlayCodeDTO</returns>
        public IEnumerable<codOutlayCodeDTO> SelectDataWithSearchByPage(Dictionary<string, string> pSearchValue, string pORDER, int pPageIndex, int pPageSize, out int pTotalCount)
        {
            // Builds the LIKE filter before the order check; only the recognised keys in the
            // dictionary contribute to it.
            string strSearch = GetSearchFilterSQL(pSearchValue);

            // The order text must consist of column names with optional ASC or DESC, so anything
            // else is rejected before it reaches the repository.
            if (!IsValidOrderBy(pORDER))
            {
                throw new ArgumentException("pORDER");
            }

            // Loads every matching row; paging is applied afterwards in memory, not in the query.
            var result = _codOutlayCodeRepository.SelectAnyData("", strSearch, pORDER, null);

            // The total is taken before paging, so it reports all matches, not just the current
            // page.
            pTotalCount = result.Count();
            // pPageIndex is zero-based: with index 2 and size 10, rows 0 to 19 are skipped and
            // rows 20 to 29 are returned.
            result = result.Skip(pPageIndex * pPageSize).Take(pPageSize);

            // Maps only the paged entities back to DTOs.
            return AutoMapper.Mapper.Map<IEnumerable<codOutlayCodeDTO>>(result);
        }

        /// <summary>
        /// 透過CustomSearch查詢(不需排序)
        /// <para>Key值：填入Domain/codOutlayCode的屬性名稱</para>
        /// <para>Value值：填入要查詢的值</para>
        /// </summary>
        /// <param name="pSearchValue">查詢條件Dictionary(Key：欄位名稱；Value：查詢值)</param>
        /// <param name="pPageIndex">目前所在頁數</param>
        /// <param name="pPageSize">每頁資料總數</param>
        /// <param name="pTotalCount">(Output)總共有幾筆資料</param>
        /// <returns>codOutlayCodeDTO</returns>
        public IEnumerable<codOutlayCodeDTO> SelectDataWithSearchByPage(Dictionary<string, string> pSearchValue, int pPageIndex, int pPageSize, out int pTotalCount)
        {
            // Only codCodeVer is marked DESC; oulOutlayCode has no direction, which SQL treats as
            // ascending, so codes sort A to Z with newer versions first within each code.
            return this.SelectDataWithSearchByPage(pSearchValue, "A.oulOutlayCode,A.codCodeVer  DESC", pPageIndex, pPageSize, out pTotalCount);
        }

        /// <summary>
        /// 將查詢值中的單引號跳脫
        /// </summary>
        /// <param name="pValue">查詢值</param>
        /// <returns></returns>
        private static string EscapeSqlValue(string pValue)
        {
            // Doubling each single quote keeps the value inside the quoted literal built by
            // GetSearchFilterSQL, for example O'Brien becomes O''Brien; null is returned
            // unchanged.
            return pValue == null ? pValue : pValue.Replace("'", "''");
        }

        /// <summary>
        /// 檢查排序條件是否僅由欄位名稱與 ASC/DESC 組成
        /// </summary>
        /// <param name="pOrder">排序條件</param>
        /// <returns></returns>
        private static bool IsValidOrderBy(string pOrder)
        {
            // An empty or whitespace order is accepted, and the caller passes it to the repository
            // unchanged.
            if (string.IsNullOrWhiteSpace(pOrder))
            {
                return true;
            }
            // Each comma-separated item must be an optional alias or bracketed prefix with a dot,
            // a word column name and an optional ASC or DESC, ignoring case. "A.codCodeVer  DESC"
            // passes, while "LEN(oulLevel)" fails because of the parentheses.
            return pOrder.Split(',').All(item => Regex.IsMatch(item,
                @"^\s*(\[?\w+\]?\.)?\[?\w+\]?(\s+(ASC|DESC))?\s*$", RegexOptions.IgnoreCase));
        }

        /// <summary>
        /// GetSearchFilterSQL
        /// </summary>
        /// <param name="pSearchValue">查詢條件Dictionary(Key：欄位名稱；Value：查詢值)</param>
        /// <returns></returns>
        private string GetSearchFilterSQL(Dictionary<string, string> pSearchValue)
        {
            // Stays empty when the dictionary is null, empty or holds no recognised key with a
            // non-empty value.
            string strSearch = "";
            string strDicKey = "";

            // Each block below handles one fixed column, so fragments always appear in this code's
            // order regardless of dictionary order, and unknown keys are ignored.
            if (pSearchValue != null && pSearchValue.Count > 0)
            {
                #region [codCodeVer]
                strDicKey = "codCodeVer";
                if (pSearchValue.ContainsKey(strDicKey) && !string.IsNullOrEmpty(pSearchValue[strDicKey]))
                {
                    // Each fragment begins with AND and ends with a newline; for
                    // {"codCodeVer":"3"} it yields AND A.codCodeVer LIKE '%3%', a substring match
                    // on the column.
                    strSearch = strSearch + "AND A.codCodeVer LIKE '%" + EscapeSqlValue(pSearchValue[strDicKey]) + "%' " + Environment.NewLine;
                }
                #endregion
                #region [oulOutlayCode]
                strDicKey = "oulOutlayCode";
                if (pSearchValue.ContainsKey(strDicKey) && !string.IsNullOrEmpty(pSearchValue[strDicKey]))
                {
                    // Only quotes are escaped, so % and _ typed in a value still act as LIKE
                    // wildcards.
                    strSearch = strSearch + "AND A.oulOutlayCode LIKE '%" + EscapeSqlValue(pSearchValue[strDicKey]) + "%' " + Environment.NewLine;
                }
                #endregion
                #region [oulOutlayName]
                strDicKey = "oulOutlayName";
                if (pSearchValue.ContainsKey(strDicKey) && !string.IsNullOrEmpty(pSearchValue[strDicKey]))
                {
                    strSearch = strSearch + "AND A.oulOutlayName LIKE '%" + EscapeSqlValue(pSearchValue[strDicKey]) + "%' " + Environment.NewLine;
                }
                #endregion
                #region [oulLevel]
                strDicKey = "oulLevel";
                if (pSearchValue.ContainsKey(strDicKey) && !string.IsNullOrEmpty(pSearchValue[strDicKey]))
                {
                    strSearch = strSearch + "AND A.oulLevel LIKE '%" + EscapeSqlValue(pSearchValue[strDicKey]) + "%' " + Environment.NewLine;
                }
                #endregion
                #region [oulLevelEnd]
                strDicKey = "oulLevelEnd";
                if (pSearchValue.ContainsKey(strDicKey) && !string.IsNullOrEmpty(pSearchValue[strDicKey]))
                {
                    strSearch = strSearch + "AND A.oulLevelEnd LIKE '%" + EscapeSqlValue(pSearchValue[strDicKey]) + "%' " + Environment.NewLine;
                }
                #endregion
                #region [oulAccKind]
                strDicKey = "oulAccKind";
                if (pSearchValue.ContainsKey(strDicKey) && !string.IsNullOrEmpty(pSearchValue[strDicKey]))
                {
                    strSearch = strSearch + "AND A.oulAccKind LIKE '%" + EscapeSqlValue(pSearchValue[strDicKey]) + "%' " + Environment.NewLine;
                }
                #endregion
                #region [oulCodeKind]
                strDicKey = "oulCodeKind";
                if (pSearchValue.ContainsKey(strDicKey) && !string.IsNullOrEmpty(pSearchValue[strDicKey]))
                {
                    strSearch = strSearch + "AND A.oulCodeKind LIKE '%" + EscapeSqlValue(pSearchValue[strDicKey]) + "%' " + Environment.NewLine;
                }
                #endregion
                #region [oulCodeFinal]
                strDicKey = "oulCodeFinal";
                if (pSearchValue.ContainsKey(strDicKey) && !string.IsNullOrEmpty(pSearchValue[strDicKey]))
                {
                    strSearch = strSearch + "AND A.oulCodeFinal LIKE '%" + EscapeSqlValue(pSearchValue[strDicKey]) + "%' " + Environment.NewLine;
                }
                #endregion
                #region [oulMapMainCode]
                strDicKey = "oulMapMainCode";
                if (pSearchValue.ContainsKey(strDicKey) && !string.IsNullOrEmpty(pSearchValue[strDicKey]))
                {
                    strSearch = strSearch + "AND A.oulMapMainCode LIKE '%" + EscapeSqlValue(pSearchValue[strDicKey]) + "%' " + Environment.NewLine;
                }
                #endregion
                #region [oulMapPlanCode]
                strDicKey = "oulMapPlanCode";
                if (pSearchValue.ContainsKey(strDicKey) && !string.IsNullOrEmpty(pSearchValue[strDicKey]))
                {
                    strSearch = strSearch + "AND A.oulMapPlanCode LIKE '%" + EscapeSqlValue(pSearchValue[strDicKey]) + "%' " + Environment.NewLine;
                }
                #endregion
                #region [oulMapWorkCode]
                strDicKey = "oulMapWorkCode";
                if (pSearchValue.ContainsKey(strDicKey) && !string.IsNullOrEmpty(pSearchValue[strDicKey]))
                {
                    strSearch = strSearch + "AND A.oulMapWorkCode LIKE '%" + EscapeSqlValue(pSearchValue[strDicKey]) + "%' " + Environment.NewLine;
                }
                #endregion
                #region [oulCheckNo]
                strDicKey = "oulCheckNo";
                if (pSearchValue.ContainsKey(strDicKey) && !string.IsNullOrEmpty(pSearchValue[strDicKey]))
                {
                    strSearch = strSearch + "AND A.oulCheckNo LIKE '%" + EscapeSqlValue(pSearchValue[strDicKey]) + "%' " + Environment.NewLine;
                }
                #endregion
                #region [oulAliasNo]
                strDicKey = "oulAliasNo";
                if (pSearchValue.ContainsKey(strDicKey) && !string.IsNullOrEmpty(pSearchValue[strDicKey]))
                {
                    strSearch = strSearch + "AND A.oulAliasNo LIKE '%" + EscapeSqlValue(pSearchValue[strDicKey]) + "%' " + Environment.NewLine;
                }
                #endregion
                #region [oulAliasName]
                strDicKey = "oulAliasName";
                if (pSearchValue.ContainsKey(strDicKey) && !string.IsNullOrEmpty(pSearchValue[strDicKey]))
                {
                    strSearch = strSearch + "AND A.oulAliasName LIKE '%" + EscapeSqlValue(pSearchValue[strDicKey]) + "%' " + Environment.NewLine;
                }
                #endregion
                #region [oulCreateDate]
                strDicKey = "oulCreateDate";
                if (pSearchValue.ContainsKey(strDicKey) && !string.IsNullOrEmpty(pSearchValue[strDicKey]))
                {
                    // Date columns are matched with the same substring LIKE as text columns, so
                    // the value is compared against the column as the database renders it.
                    strSearch = strSearch + "AND A.oulCreateDate LIKE '%" + EscapeSqlValue(pSearchValue[strDicKey]) + "%' " + Environment.NewLine;
                }
                #endregion
                #region [oulStopFlag]
                strDicKey = "oulStopFlag";
                if (pSearchValue.ContainsKey(strDicKey) && !string.IsNullOrEmpty(pSearchValue[strDicKey]))
                {
                    strSearch = strSearch + "AND A.oulStopFlag LIKE '%" + EscapeSqlValue(pSearchValue[strDicKey]) + "%' " + Environment.NewLine;
                }
                #endregion
                #region [oulStopDate]
                strDicKey = "oulStopDate";
                if (pSearchValue.ContainsKey(strDicKey) && !string.IsNullOrEmpty(pSearchValue[strDicKey]))
                {
                    strSearch = strSearch + "AND A.oulStopDate LIKE '%" + EscapeSqlValue(pSearchValue[strDicKey]) + "%' " + Environment.NewLine;
                }
                #endregion
                #region [oulChildCnt]
                strDicKey = "oulChildCnt";
                if (pSearchValue.ContainsKey(strDicKey) && !string.IsNullOrEmpty(pSearchValue[strDicKey]))
                {
                    strSearch = strSearch + "AND A.oulChildCnt LIKE '%" + EscapeSqlValue(pSearchValue[strDicKey]) + "%' " + Environment.NewLine;
                }
                #endregion
                #region [oulAbateKind]
                strDicKey = "oulAbateKind";
                if (pSearchValue.ContainsKey(strDicKey) && !string.IsNullOrEmpty(pSearchValue[strDicKey]))
                {
                    strSearch = strSearch + "AND A.oulAbateKind LIKE '%" + EscapeSqlValue(pSearchValue[strDicKey]) + "%' " + Environment.NewLine;
                }
                #endregion
                #region [oulCategory]
                strDicKey = "oulCategory";
                if (pSearchValue.ContainsKey(strDicKey) && !string.IsNullOrEmpty(pSearchValue[strDicKey]))
                {
                    strSearch = strSearch + "AND A.oulCategory LIKE '%" + EscapeSqlValue(pSearchValue[strDicKey]) + "%' " + Environment.NewLine;
                }
                #endregion
            }
            // Returned to SelectDataWithSearchByPage, which passes it as the second argument of
            // SelectAnyData.
            return strSearch;
        }

        /// <summary>
        /// 選擇全部資料
        /// </summary>
        /// <returns></returns>
        public IEnumerable<codOutlayCodeDTO> SelectAllData()
        {
            // Passes empty filter and order strings and a null final argument, the same call shape
            // the paged search uses but with no conditions.
            return AutoMapper.Mapper.Map<IEnumerable<codOutlayCodeDTO>>(_codOutlayCodeRepository.SelectAnyData("", "", "", null));
        }

        /// <summary>
        /// 透過Key來選擇資料
        /// </summary>
        /// <param name="poulOutlayCode">PK</param>
        /// <param name="pcodCodeVer">PK</param>
        /// <returns></returns>
        public IEnumerable<codOutlayCodeDTO> SelectDataByKeys(string poulOutlayCode, int pcodCodeVer)
        {
            // The same key checks as DeleteDataByKeys run before any repository call, so a missing
            // code throws ArgumentNullException.
            if (string.IsNullOrEmpty(poulOutlayCode))
            {
                throw new ArgumentNullException("poulOutlayCode");
            }
            if (string.IsNullOrEmpty(pcodCodeVer.ToString()))
            {
                throw new ArgumentNullException("pcodCodeVer");
            }

            // A domain entity carrying only the two key values is the lookup criteria; the result
            // is a sequence, which may be empty when no row matches.
            return AutoMapper.Mapper.Map<IEnumerable<codOutlayCodeDTO>>(_codOutlayCodeRepository.SelectData(new codOutlayCode()
            {
                oulOutlayCode = poulOutlayCode,
                codCodeVer = pcodCodeVer

            }));
        }

        /// <summary>
        /// 透過Key來刪除資料(實體刪除)
        /// </summary>
        /// <param name="poulOutlayCode">PK</param>
        /// <param name="pcodCodeVer">PK</param>
        /// <returns></returns>
        public int DeleteDataByKeys(string poulOutlayCode, int pcodCodeVer)
        {
            // Arguments are checked before the transaction opens, so invalid keys throw without
            // creating a scope.
            if (string.IsNullOrEmpty(poulOutlayCode))
            {
                throw new ArgumentNullException("poulOutlayCode");
            }
            if (string.IsNullOrEmpty(pcodCodeVer.ToString()))
            {
                throw new ArgumentNullException("pcodCodeVer");
            }

            // The delete is a physical removal, and it is committed only when the repository call
            // returns without throwing.
            using (TransactionScope ts = new TransactionScope())
            {
                int intNum = 0;

                try
                {
                    // Passes an entity holding only the two keys; the returned count is whatever
                    // DeleteData reports.
                    intNum = _codOutlayCodeRepository.DeleteData(new codOutlayCode()
                    {
                        oulOutlayCode = poulOutlayCode,
                        codCodeVer = pcodCodeVer
                    });

                    ts.Complete();
                }
                catch (Exception)
                {
                    throw;
                }

                // Returned after Complete, so the count reflects a delete that will commit when
                // the scope is disposed.
                return intNum;
            }
        }
    }
}
