/*
 * Sends a MoMo refund for one sub-merchant transaction and records it for later status checks. The
 * original request-to-pay record identifies the host and the payer, and the unrefunded share of
 * the transaction is located. The amount is summed and sent in the master transaction's currency.
 * Only an Accepted reply leads to the writes: a callback record keyed by a new reference GUID, the
 * refund on the share, and a pending entry the callback manager picks up at its RunTime.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.IntegrationMessages.MOMOPay;
using Common.Message.MoMoPayManagement;
using Framework.Core;
using Framework.Manager;
using Newtonsoft.Json;
using SOLRANEX.DBHelper;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.Utilities;
using System;
using System.Globalization;
using System.Linq;
using System.Net;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>
    /// Refunds a sub-merchant's share through the MTN MoMo refund API, against the customer's request to pay; the refund is
    /// recorded on the share and its outcome waits in MoMoPayCallBackManager.PendingRequests.
    /// </summary>
    public class MomoPayRefundService : CubeOperationBase<MomoPayRefundServiceReq, MomoPayRefundServiceRes>
    {
        protected override void Execute(MomoPayRefundServiceReq requestParameter, MomoPayRefundServiceRes responseParameter)
        {
            var payment = MomoPayCallBackRequestDBHelper.GetMomoPayCallBackRequest(requestParameter.ReferenceForR2P);
            // A missing payment record, or one without HostRefId, leaves host null and ends in a
            // business exception before anything is sent.
            var host = payment?.HostRefId == null ? null : MWServer.Instance.HostsFactory.GetHost(payment.HostRefId.Value);
            if (host == null)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.HostNotExist);
            }
            // First throws when no share of this TransactionId has IsRefund false.
            var share = MomoPaySettelmentAfterDeliveryDbHelper.GetByMasterTxnIdAndMerchantRefId(requestParameter.MasterTransactionId, requestParameter.MerchantRefId)
                .First(x => !x.IsRefund && x.TransactionId == requestParameter.TransactionId);
            // The currency comes from the master transaction, not the sub-merchant transaction.
            // First throws if that currency is not cached.
            var currency = CacheManager.Instance.CurrencyList.First(c => c.Id == TransactionDBHelper.GetTransaction(requestParameter.MasterTransactionId).CurrencyId);
            // The refund amount in minor units adds transaction, delivery, logistic fees and
            // discount, but not commission: 5000 + 1000 + 200 + 300 gives 6500.
            long amount = requestParameter.TransactionAmount + requestParameter.TransactionDeliveryAmount + requestParameter.TransactionLogisticFees
                + requestParameter.TransactionDiscountAmount;
            var referenceId = Guid.NewGuid();
            // The amount is converted from minor units with the currency's decimal places and
            // written with the invariant culture, so the separator is a dot. referenceIdToRefund
            // points at the original request to pay.
            var request = new MOMOPayRefundReq
            {
                amount = AmountConverter.ConvertFromPiaster(amount, currency.DecimalPlace).ToString(CultureInfo.InvariantCulture),
                currency = currency.Code,
                externalId = requestParameter.TransactionId.ToString(),
                payerMessage = $"Refund for transaction id {requestParameter.TransactionId}",
                payeeNote = $"Refund for transaction id {requestParameter.TransactionId}",
                referenceIdToRefund = requestParameter.ReferenceForR2P.ToString()
            };
            ExternalRequest = JsonConvert.SerializeObject(request);
            // The new GUID is the request's reference id. The same value keys the callback record
            // and the pending entry, and is returned to the caller.
            var reply = (MOMOPayExternalRes)host.SendMessage(request, new MOMOPayConfigurations
            {
                TransactionType = MOMOPayConstants.MOMOPayTransactionType.Refund,
                RequestReferenceId = referenceId.ToString()
            });
            ExternalResponse = JsonConvert.SerializeObject(reply);
            // Any status other than 202 Accepted throws before anything is stored, so a rejected
            // refund leaves no records.
            if (reply.ResponseCode != HttpStatusCode.Accepted)
            {
                throw new SOLRANEXException(MwServerConstants.ErrorInReadingMessageFromServer);
            }
            // The callback record keeps the serialized request and all the amounts, commission
            // included.
            MomoPayCallBackRequestDBHelper.SaveMomoPayCallBackRequest(new MomoPayCallBackRequest
            {
                IdGuid = referenceId,
                CallBackType = (int)MomoPayCallBackTypes.Refund,
                CallBackStatus = (int)MomoPayCallBackStatuses.Initiated,
                MobileNumber = payment.MobileNumber,
                HostRefId = host.HostRefId,
                RequestStr = ExternalRequest,
                MerchantRefId = requestParameter.MerchantRefId,
                TerminalNodeId = requestParameter.TerminalNodeId,
                TransactionId = requestParameter.TransactionId,
                MasterTransactionId = requestParameter.MasterTransactionId,
                TransactionAmount = requestParameter.TransactionAmount,
                TransactionDeliveryAmount = requestParameter.TransactionDeliveryAmount,
                TransactionLogisticFees = requestParameter.TransactionLogisticFees,
                TransactionCommissionAmount = requestParameter.TransactionCommissionAmount,
                TransactionDiscountAmount = requestParameter.TransactionDiscountAmount
            });
            MomoPaySettelmentAfterDeliveryDbHelper.SaveRefund(share.Id, requestParameter.TransactionAmount, requestParameter.TransactionDeliveryAmount,
                requestParameter.TransactionLogisticFees, requestParameter.TransactionCommissionAmount, requestParameter.TransactionDiscountAmount);
            // Hosts that need manual status checks are polled after 30 seconds, others after five
            // minutes. The pending entry carries only the transaction amount.
            MoMoPayCallBackManager.PendingRequests.TryAdd(referenceId, new PendingRequest
            {
                RunTime = host.ManualCheckStatus ? DateTime.Now.AddSeconds(30) : DateTime.Now.AddMinutes(5),
                CallBackType = (int)MomoPayCallBackTypes.Refund,
                CallBackStatus = (int)MomoPayCallBackStatuses.Initiated,
                MobileNumber = payment.MobileNumber,
                HostId = host.HostID,
                MerchantRefId = requestParameter.MerchantRefId,
                TerminalNodeId = requestParameter.TerminalNodeId,
                TransactionId = requestParameter.TransactionId,
                MasterTransactionId = requestParameter.MasterTransactionId,
                TransactionAmount = requestParameter.TransactionAmount
            });
            responseParameter.ReferenceId = referenceId;
            responseParameter.Success = true;
        }
    }
}
