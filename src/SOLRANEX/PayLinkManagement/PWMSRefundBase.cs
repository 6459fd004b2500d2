/*
 * Refunds a wallet payment through the PWMS wallet system under a temporary hold on the payment's
 * refundable balance. The hold is placed first with message type 0. The signed
 * ConfirmRefundTransfer request is then sent, and an approved reply is stored as a refund and
 * copied into the response. Once the hold was placed, the finally block always repeats the check
 * with message type 1. Refusals come back in Message, and FillErrorResponse puts exception errors
 * there too.
 */
using Common.Constants;
using Common.Message.BalanceManagement;
using Common.Message.IntegrationMessages.PWMS;
using Framework.Core;
using Framework.Definitions;
using Framework.Manager;
using Newtonsoft.Json;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.Security;
using SOLRANEX.Utilities;
using System.Collections.Generic;
using System.Linq;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>
    /// A refund of a wallet payment at the wallet system (PWMS), from the merchant's wallet back to the payer's. The amount is
    /// held against what is left to refund of the payment while the wallet system is asked; an approved refund is stored.
    /// </summary>
    public class PWMSRefundBase : RefundOperationBase<PWMSRefundReq, PWMSRefundRes>
    {
        protected override void Execute(PWMSRefundReq requestParameter, PWMSRefundRes responseParameter)
        {
            var txn = requestParameter.Txn;
            // The requested amount is turned into minor units with the currency's decimal
            // fraction. This integer is what the hold and the stored refund use, while PWMS is
            // sent the original decimal.
            long amount = AmountConverter.ConvertToPiaster(requestParameter.Amount, CurrencyManagement.GetDecimalFraction(txn.CurrencyId));
            var refundShadowBalance = new ValidateRefundShadowBalance();
            var hold = new ValidateRefundShadowBalanceReq { TxnAmount = amount.ToString(), MessageTypeID = 0, Transaction = txn };
            var held = refundShadowBalance.RefundShadowBalanceCheck(hold);
            // A refused hold returns at once. This happens before the try, so no message type 1
            // call follows.
            if (!held.Success)
            {
                responseParameter.Message = held.ErrorMessage;
                return;
            }
            try
            {
                var request = new ConfirmRefundTransferReq
                {
                    ChannelId = CubePwmsChannelId,
                    MID = requestParameter.MerchantChannel.MerchantIdForSupportServices.ToString("0"),
                    TID = txn.TerminalId.ToString("0"),
                    Amount = requestParameter.Amount,
                    TahweelTxnId = txn.ExternalReceiptNo,
                    RefundReason = requestParameter.RefundReason,
                    EnableMultiRefundPerBank = requestParameter.IsEnableMultiRefund,
                    RefundSource = requestParameter.RefundTransactionDetails?.RefundSource,
                    RefundUserCreatorId = requestParameter.RefundTransactionDetails?.RefundUserCreatorId
                };
                // The hash covers only amount, MID and channel id, signed with the configured
                // secret. N2 gives two decimals and group separators under the current culture,
                // such as "1,234.50" for 1234.5.
                request.SecureHash = SecureHash.GenerateSecureHash(SecureHashGenerator.ComposeData(new Dictionary<string, string>
                {
                    { SecureHashKeys.Amount.ToString(), request.Amount.ToString("N2") },
                    { SecureHashKeys.MID.ToString(), request.MID },
                    { SecureHashKeys.ChannelId.ToString(), request.ChannelId.ToString() }
                }), CubePwmsSecretKey);
                ExternalRequest = JsonConvert.SerializeObject(request);
                var reply = PWMSCommunicator.Instance.SendRequest<ConfirmRefundTransferRes>(request, PWMSCommunicatorActions.ConfirmRefundTransfer, RequestLanguage);
                ExternalResponse = JsonConvert.SerializeObject(reply);
                // A null reply is reported as a connection error. A refused one passes on the
                // wallet system's message.
                if (reply == null || !reply.Success)
                {
                    responseParameter.Message = reply?.Message ?? MwServerConstants.ServerConnectionError;
                    return;
                }
                // The refund is stored, with the minor-unit amount and the wallet system's
                // ExternalTxnId, only after approval.
                StoreRefund(txn, amount, requestParameter.RefundTransactionDetails, reply.ExternalTxnId);
                responseParameter.Success = SuccessEnum.Success;
                responseParameter.Message = CacheManager.Instance.GetTransactionResponseDescription((int)ResponseCode.SUCCESSFUL_TRANSACTION);
                responseParameter.TxnDate = reply.TxnDate;
                responseParameter.ExternalTxnId = reply.ExternalTxnId;
                responseParameter.ReceiverAccountNumber = reply.ReceiverAccountNumber;
                responseParameter.ReceiverName = reply.ReceiverName;
                responseParameter.ReceiverScheme = reply.ReceiverScheme;
            }
            finally
            {
                // Runs whether the refund succeeded, was refused or threw, so every placed hold is
                // followed by a message type 1 call.
                hold.MessageTypeID = 1;
                refundShadowBalance.RefundShadowBalanceCheck(hold);
            }
        }

        protected override void FillErrorResponse(PWMSRefundRes responseParameter, System.Exception ex)
        {
            base.FillErrorResponse(responseParameter, ex);
            // The last error recorded by the base class becomes Message, so callers reading
            // Message see why the refund failed.
            responseParameter.Message = responseParameter.Errors.LastOrDefault();
        }
    }
}
