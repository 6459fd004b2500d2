/*
 * Refunds an mVisa payment through the host registered for the mVisa message format. It builds a
 * card refund from the original receipt number and the converted amount, and records the request
 * and reply as JSON. Only on the success action code does it store the refund and return its ID. A
 * missing host or any other action code throws SOLRANEXBusinessException before anything is
 * stored.
 */
using Common.Constants;
using Common.Exceptions;
using Common.Message.IntegrationMessages;
using Common.Message.mVisaMessages;
using Framework.Core;
using Framework.Definitions;
using Newtonsoft.Json;
using SOLRANEX.Utilities;

namespace SOLRANEX.mVisaManagement
{
    /// <summary>A refund of an mVisa payment at the mVisa host (the host of the mVisa format), by its reference there.</summary>
    public class P2MRefundService : RefundOperationBase<P2MRefundmVisaReq, P2MRefundmVisaRes>
    {
        protected override void Execute(P2MRefundmVisaReq requestParameter, P2MRefundmVisaRes responseParameter)
        {
            var host = MWServer.Instance.HostsFactory.GetHostByMessageFormat(MessageFormat.mVisa);
            if (host == null)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.HostNotExist);
            }
            var txn = requestParameter.Transaction;
            var request = new CardRefundReq
            {
                OriginalReference = txn.ExternalReceiptNo,
                Amount = AmountConverter.ConvertToPiaster(requestParameter.Amount, CurrencyManagement.GetDecimalFraction(txn.CurrencyId)),
                Currency = txn.CurrencyId
            };
            ExternalRequest = JsonConvert.SerializeObject(request);
            var reply = host.SendMessage(request);
            // ExternalResponse is set only after a reply arrives, so a send that throws leaves
            // only the request recorded.
            ExternalResponse = JsonConvert.SerializeObject(reply);
            if (reply.ActionCode != MiGSConstants.SuccessActionCode)
            {
                throw new SOLRANEXBusinessException(reply.Message ?? MwServerConstants.ErrorInReadingMessageFromServer);
            }
            responseParameter.ExternalTxnId = StoreRefund(txn, request.Amount, requestParameter.RefundTransactionDetails, txn.ExternalReceiptNo).ID.ToString();
            responseParameter.Success = SuccessEnum.Success;
        }
    }
}
