/*
 * Voids an authorization by passing the transaction id, network reference and the request's
 * terminal id to VoidAuthTransactionBase. It then copies the outcome back into the response.
 */
using Common.Message.CubeMessages.PayLink;
using Common.Message.Framework.core;
using Framework.Core;
using System.Linq;

namespace SOLRANEX.PayLinkManagement
{
    public class VoidAuthTransactionService : VoidAuthTransactionService<VoidAuthTransactionReq, VoidAuthTransactionRes>
    {
    }

    public class VoidAuthTransactionService<T, R> : PayLinkOperationBase<T, R> where T : VoidAuthTransactionReq, new()
        where R : VoidAuthTransactionRes, new()
    {
        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            VoidAuthTransactionBase voidAuthTransactionBase = new VoidAuthTransactionBase();
            // The terminal id comes from the authenticated request terminal, not from the request
            // body.
            var res = voidAuthTransactionBase.ExecuteOperation(new VoidAuthTransactionBaseReq()
            {
                TransactionId = requestParameter.TransactionId,
                NetworkReference = requestParameter.NetworkReference,
                TerminalId = requestTerminal.TerminalId
            });

            // Only the first error is reported. A null result or a null error list gives an empty
            // message.
            responseParameter.Message = res != null && res.Errors != null ? res.Errors.FirstOrDefault() : "";
            responseParameter.ExternalTxnId = res?.ExternalTxnId;
            // A null result or any status other than SuccessEnum.Yes gives Success false.
            responseParameter.Success = (res?.Success == Framework.Definitions.SuccessEnum.Yes) ? true : false;

        }
    }
}
