/*
 * MTN refund messages reuse the PayLink request and response bases and the MoMo RefundMerchant
 * split. The request's TransactionId is a long, while the response returns TransactionId and
 * ReferenceId as strings.
 */
using Common.Message.CubeMessages.PayLink;
using Common.Message.MoMoPayManagement;
using System.Collections.Generic;

namespace Common.Message.MTNRefund
{
    public class MTNRefundReq : PayLinkRequestBase
    {
        public long TransactionId { get; set; }
        public decimal Amount { get; set; }
        public List<RefundMerchant> RefundMerchants { get; set; }
    }

    public class MTNRefundRes : PayLinkResponseBase
    {
        public string refundType { get; set; }
        public string TransactionId { get; set; }
        public string ReferenceId { get; set; }
    }
}
