/*
 * Settles a merchant's debt in two steps. First it uses up the free amount on each listed
 * unsettled transfer, raising that transfer's RefundAmount and saving it. Any debt left is then
 * requested from the merchant's MoMo wallet through the host that matches the bank. An accepted
 * request is stored as a pending callback, both in the database and in
 * MoMoPayCallBackManager.PendingRequests, under one shared reference GUID. Success therefore only
 * means the debt was covered or the wallet request was accepted. The wallet payment itself
 * completes later.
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
    /// Takes a settled sub-merchant's refund debt back into the OVA: first from the merchant's transfers not paid out yet, the
    /// rest by a request to pay from the merchant's MoMo wallet.
    /// </summary>
    public class SettleMerchantWithOVAService : CubeOperationBase<SettleMerchantWithOVAReq, SettleMerchantWithOVARes>
    {
        protected override void Execute(SettleMerchantWithOVAReq requestParameter, SettleMerchantWithOVARes responseParameter)
        {
            long debt = requestParameter.MerchantDebt;
            foreach (var transfer in requestParameter.MerchantTransferNonSettleRequests ?? Enumerable.Empty<MomoPayTransferAfterDeliveryStatus>())
            {
                // The free amount is NetAmount − RefundAmount − RefundedCommissionAmount, with
                // null counting as 0. With debt 500, Net 1000, Refund 200 and commission 100, the
                // free amount is 700, so 500 is taken and debt drops to 0. Later transfers then
                // take min(0, …) = 0 and are skipped, as is any transfer with no free amount left.
                long taken = Math.Min(debt, transfer.NetAmount - transfer.RefundAmount - transfer.RefundedCommissionAmount.GetValueOrDefault());
                if (taken > 0)
                {
                    transfer.RefundAmount += taken;
                    debt -= taken;
                    // Each transfer is saved as soon as it changes, so a later exception leaves
                    // earlier transfers already updated.
                    MomoPayTransferAfterDeliveryStatusDbHelper.SaveMomoPayTransfetAfterDeliveryStatus(transfer);
                }
            }
            // A wallet request is sent only for debt still above zero.
            if (debt > 0)
            {
                RequestToPayFromMerchant(requestParameter, debt);
            }
            responseParameter.Success = true;
        }

        private void RequestToPayFromMerchant(SettleMerchantWithOVAReq requestParameter, long debt)
        {
            var merchant = MerchantDBHelper.GetMerchant(requestParameter.MerchantRefId);
            // A merchant with no MomoPayAccountId is looked up as account 0.
            var account = MomoPayAccountDbHelper.GetMomoPayAccount(merchant.MomoPayAccountId.GetValueOrDefault());
            // The first host with MoMoPay format and the request's BankId is used.
            var host = MWServer.Instance.HostsFactory.HostsList.FirstOrDefault(h => h.MessageFormat == MessageFormat.MoMoPay && h.BankId == requestParameter.BankId);
            if (account == null || host == null)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.InvalidMomoPayAccountData);
            }
            // The currency comes from the master transaction. First throws if that currency is not
            // in the cache.
            var currency = CacheManager.Instance.CurrencyList.First(c => c.Id == TransactionDBHelper.GetTransaction(requestParameter.MasterTransactionId).CurrencyId);
            // This GUID links the outgoing request reference, the database callback record and the
            // pending entry.
            var referenceId = Guid.NewGuid();
            var request = new SendR2PReqMoMo
            {
                amount = AmountConverter.ConvertFromPiaster(debt, currency.DecimalPlace).ToString(CultureInfo.InvariantCulture),
                currency = currency.Code,
                externalId = requestParameter.TransactionId.ToString(),
                payer = new Payer { partyIdType = "MSISDN", partyId = account.MomoPayMobileNumber },
                payerMessage = $"Refund debt of transaction id {requestParameter.TransactionId}",
                payeeNote = $"Refund debt of transaction id {requestParameter.TransactionId}"
            };
            ExternalRequest = JsonConvert.SerializeObject(request);
            var reply = (MOMOPayExternalRes)host.SendMessage(request, new MOMOPayConfigurations
            {
                TransactionType = MOMOPayConstants.MOMOPayTransactionType.R2P,
                RequestReferenceId = referenceId.ToString()
            });
            ExternalResponse = JsonConvert.SerializeObject(reply);
            // Only HTTP 202 Accepted counts. Anything else throws before a callback record is
            // stored, so a rejected request leaves no pending entry.
            if (reply.ResponseCode != HttpStatusCode.Accepted)
            {
                throw new SOLRANEXException(MwServerConstants.ErrorInReadingMessageFromServer);
            }
            MomoPayCallBackRequestDBHelper.SaveMomoPayCallBackRequest(new MomoPayCallBackRequest
            {
                IdGuid = referenceId,
                CallBackType = MOMOPayConstants.MomoPayCallBackRequestType.TransferFromMerchant,
                CallBackStatus = MOMOPayConstants.MomoPayCallBackRequestStatus.Pending,
                MobileNumber = account.MomoPayMobileNumber,
                HostRefId = host.HostRefId,
                RequestStr = ExternalRequest,
                MerchantRefId = requestParameter.MerchantRefId,
                TerminalNodeId = requestParameter.TerminalNodeId,
                TransactionId = requestParameter.TransactionId,
                MasterTransactionId = requestParameter.MasterTransactionId,
                TransactionAmount = debt
            });
            // RunTime is 30 seconds from now when the host uses ManualCheckStatus, otherwise 5
            // minutes. TryAdd does nothing if the key exists, but the GUID is newly generated.
            MoMoPayCallBackManager.PendingRequests.TryAdd(referenceId, new PendingRequest
            {
                RunTime = host.ManualCheckStatus ? DateTime.Now.AddSeconds(30) : DateTime.Now.AddMinutes(5),
                CallBackType = MOMOPayConstants.MomoPayCallBackRequestType.TransferFromMerchant,
                CallBackStatus = MOMOPayConstants.MomoPayCallBackRequestStatus.Pending,
                MobileNumber = account.MomoPayMobileNumber,
                HostId = host.HostID,
                MerchantRefId = requestParameter.MerchantRefId,
                TerminalNodeId = requestParameter.TerminalNodeId,
                TransactionId = requestParameter.TransactionId,
                MasterTransactionId = requestParameter.MasterTransactionId,
                TransactionAmount = debt
            });
        }
    }
}
