namespace codOutlayCodeT.Domain
{
    /// <summary>
    /// Named by the iDs alias of IcodOutlayCodeService; no member of it is called.
    /// </summary>
    public class DIDCollection
    {
    }
}
