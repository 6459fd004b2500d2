using Common.Message.MTNRefund;
using Framework.Core;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>
    /// MTN Refund Service
    /// </summary>
    public class MTNRefundService : MTNRefundService<MTNRefundReq, MTNRefundRes>
    {
    }
}
