using codOutlayCodeT.Domain;
using System.Collections.Generic;

namespace codOutlayCodeT.Interface.Repository
{
    /// <summary>
    /// The data calls of codOutlayCodeService; codOutlayCodeRepository implements them.
    /// </summary>
    public interface IcodOutlayCodeRepository
    {
        IEnumerable<codOutlayCode> SelectData(codOutlayCode pDataModel);
        IEnumerable<codOutlayCode> SelectAnyData(string pSELECT, string pWHERE, string pORDER, codOutlayCode pDataModel);
        int InsertData(codOutlayCode pDataModel);
        int UpdateData(codOutlayCode pDataModel);
        int DeleteData(codOutlayCode pDataModel);
    }
}
