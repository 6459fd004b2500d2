/*
 * Names one transaction by its long id for settlement; the reply adds nothing to the base PayLink
 * response.
 */
using Common.Message.CubeMessages.PayLink;

namespace Common.Message.FinancialTransactions
{
    public class SettleNowReq : PayLinkRequestBase
    {
        public long TransactionId { get; set; }
    }

    public class SettleNowRes : PayLinkResponseBase
    {
    }
}
