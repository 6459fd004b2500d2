namespace SOLRANEX.PayLinkManagement
{
    /// <summary>A card refund of a transaction taken by an NPG (Libya, LYWD ISO) host; it goes as the NPS refund does.</summary>
    public class RefundSaleNPG : RefundSaleNPS
    {
    }
}
