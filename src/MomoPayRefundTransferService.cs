using Common.Message.MoMoPayManagement;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>
    /// Momo Pay refund transfer service class
    /// </summary>
    public class MomoPayRefundTransferService 
        : MomoPayRefundTransferService<MomoPayRefundTransferReq, MomoPayRefundTransferRes>
    {
        
    }
}
