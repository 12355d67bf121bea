using codOutlayCodeT.DAT;
using System.Collections.Generic;
using System.Data;

namespace codOutlayCodeT.Biz
{
    /// <summary>
    /// Thin facade over codOutlayCodeT01: each method creates a fresh instance per call, so no
    /// state or connection is held between calls.
    /// </summary>
    public class codOutlayCodeTBase01
    {
        /// <summary>
        /// 取得最後的科室編號
        /// </summary>
        public int getSystemNo(int tmpDefault_Year , string tmpConnectionTxt)
        {
            // Only this call takes a connection string from the caller; the other methods pass
            // just the year or codes.
            return new codOutlayCodeT01().getSystemNo(tmpDefault_Year, tmpConnectionTxt);
        }

        /// <summary>
        /// outlayKind , 1:業務收入 
        /// </summary>
        public DataTable getOulayDataForKind1(int tmpYear)
        {
            return new codOutlayCodeT01().getOulayDataForKind1(tmpYear);
        }

        /// <summary>
        /// outlayKind , 2:業務成本
        /// </summary>
        public DataTable getOulayDataForKind2(int tmpYear)
        {
          return new codOutlayCodeT01().getOulayDataForKind2(tmpYear);
        }

        /// <summary>
        /// outlayKind , Not( 1:業務收入   、 2:業務成本  )
        /// </summary>
        public DataTable getOulayDataForKindNot12(int tmpYear)
        {
            return new codOutlayCodeT01().getOulayDataForKindNot12(tmpYear);
        }


        /// <summary>
        /// outlayKind , all: every code of the version, with no code family left out.
        /// </summary>
        public DataTable getOulayDataForKindNotALL(int tmpYear)
        {
            return new codOutlayCodeT01().getOulayDataForKindNotALL(tmpYear);
        }

        /// <summary>
        /// 依會計科目代碼，取得下層代碼資料，會計科目代碼 = ''時為上層代碼 。 2020/2/3 由 getoulay_DDL_JSONString 調整為 getoulayJSONString
        /// [{ 'key': 0 , 'value': '0 業務收入' , 'noLeaf':'false'} ,{ 'key': 1 , 'value': '01 業務成本' , 'noLeaf':'true'} , { 'key': 2 , 'value': '01 管理及總務費用' , 'noLeaf':'true'}]
        /// 裡階科目代碼，傳出格式  公式代號:代號,單項科目:單項科目代號, 表在outlay(  ontlayCode)
        /// </summary>
        public List<codOutlayCodeT01.DDLOutlayCodeItem> getoulayJSONStringbyoutlayCode(string tmptsbOutlayCode , int tmpYear , int tmpoulLevelEnd)
        {
            // An empty tmptsbOutlayCode names no stored code, so it returns null; tmpoulLevelEnd is
            // passed through unchanged.
            return new codOutlayCodeT01().getoulayJSONStringbyoutlayCode(tmptsbOutlayCode, tmpYear, tmpoulLevelEnd);
        }

        /// <summary>
        /// 依會計科目代碼，取得下層代碼資料，會計科目代碼 = ''時為上層代碼 。 2020/2/3 由 getoulay_DDL_JSONString 調整為 getoulayJSONString
        /// [{ 'key': 0 , 'value': '0 業務收入' , 'noLeaf':'false'} ,{ 'key': 1 , 'value': '01 業務成本' , 'noLeaf':'true'} , { 'key': 2 , 'value': '01 管理及總務費用' , 'noLeaf':'true'}]
        /// 裡階科目代碼，傳出格式  公式代號:代號,單項科目:單項科目代號, 表在outlay(  ontlayCode)
        /// 直接讀DB科目
        /// </summary>
        public List<codOutlayCodeT01.DDLOutlayCodeItem> getoulayJSONStringbyoutlayCode_For_CDGBCE(string tmptsbOutlayCode, string accDepCode, int codCodeVer)
        {
            // Selects by department code and code version instead of year, so results follow
            // accDepCode and codCodeVer.
            return new codOutlayCodeT01().getoulayJSONStringbyoutlayCode_For_CDGBCE(tmptsbOutlayCode, accDepCode, codCodeVer);
        }
    }
}
