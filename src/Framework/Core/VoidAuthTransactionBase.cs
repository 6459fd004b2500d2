/*
 * Voids an open authorisation. It is found by transaction id, network reference and terminal, and
 * an MT400 for its full amount is sent to its host through CaptureTransactionBase. The
 * authorisation is closed only after the host reports success. A failed void leaves it open and
 * returns the host's message in Errors.
 */
using Common.Constants;
using Common.Message.Framework.core;
using Framework.Definitions;
using SOLRANEX.DBHelper;

namespace Framework.Core
{
    /// <summary>Voids an open authorisation at the host that authorised it, releasing the amount it held.</summary>
    public class VoidAuthTransactionBase : CubeOperationBase<VoidAuthTransactionBaseReq, VoidAuthTransactionBaseRes>
    {
        protected override void Execute(VoidAuthTransactionBaseReq requestParameter, VoidAuthTransactionBaseRes responseParameter)
        {
            var auth = CaptureTransactionBase.GetOpenAuthorization(requestParameter.TransactionId, requestParameter.NetworkReference, requestParameter.TerminalId);
            // The authorisation id is returned even when the void fails, so the caller can still
            // refer to the authorisation.
            responseParameter.ExternalTxnId = auth.ID.ToString();
            var response = CaptureTransactionBase.SendToHost(auth, MessageTypeConstants.MT400, (long)auth.Amount, null, null, null);
            if (response.Success != SuccessEnum.Success)
            {
                responseParameter.Errors.Add(response.Message);
                return;
            }
            // Closing happens only after the host's success. If the host refused, the early return
            // keeps the authorisation open for a later capture or void.
            CardTransactionDBHelper.CloseAuthTransaction(auth.ID, false);
            responseParameter.Success = SuccessEnum.Success;
        }
    }
}
