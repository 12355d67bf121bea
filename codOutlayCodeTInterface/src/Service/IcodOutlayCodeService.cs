/*
 * Contract for deleting data keyed by a string code and an integer version, returning an int.
 */
using iDs=codOutlayCodeT.Domain.DIDCollection;

namespace codOutlayCodeT.Interface.Service
{
    public interface IcodOutlayCodeService
    { int DeleteDataByKeys(string poulOutlayCode, int pcodCodeVer);

    }
}
