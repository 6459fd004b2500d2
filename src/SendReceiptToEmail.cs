/*
 * Forwards a pay-link request to email a transaction receipt: the request's fields are copied into
 * a SendtransactionReceiptReq, a SendReceipt operation executes it, and its status is reduced to a
 * boolean on the response.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Common.Message.CubeMessages;
using Common.Message.TransactionMessages;
using Framework.Core;
using Framework.Definitions;
using Framework.Manager;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>
    /// Closes the generic operation over the base request and response types.
    /// </summary>
    public class SendReceiptToEmailService : SendReceiptToEmail<SendReceiptToEmailReq, SendReceiptToEmailRes>
    {
       
    }

    public class SendReceiptToEmail<T,R> : PayLinkOperationBase<T, R>
        where T : SendReceiptToEmailReq, new()
        where R : SendReceiptToEmailRes, new()
    {
        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            SendtransactionReceiptReq req = new SendtransactionReceiptReq();
            req.EmailTo = requestParameter.EmailTo;
            req.ExternalReceiptNo = requestParameter.ExternalReceiptNo;
            req.TransactionChannel = requestParameter.TransactionChannel;
            req.TransactionId = requestParameter.TransactionId;
            req.MerchantId = requestParameter.MerchantId;
            SendReceipt sendReceiptOperation = new SendReceipt();
            var sendReceiptResponse = sendReceiptOperation.ExecuteOperation(req);
            // Any status other than SuccessEnum.Success yields false, and nothing else from the
            // send response reaches the caller.
            responseParameter.Success = sendReceiptResponse.Success == SuccessEnum.Success;
        }
    }
}
