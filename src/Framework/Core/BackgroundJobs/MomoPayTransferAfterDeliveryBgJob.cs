/*
 * Settles a sub-merchant share after delivery by sending a merchant transfer to the MoMoPay host
 * of the transfer's bank. Transfer checks the record, sends the request, reads its status once,
 * and then either calls Finish or queues a pending status check. In every case it saves a callback
 * record and the transfer record, and it throws when the outcome is Failed. Finish holds the
 * settle-or-fail step on its own, taking only the record and whether it was paid.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.IntegrationMessages.MOMOPay;
using Framework.Manager;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SOLRANEX.DBHelper;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.Utilities;
using System;
using System.Globalization;
using System.Linq;
using System.Net;

namespace Framework.Core.BackgroundJobs
{
    /// <summary>Pays a sub-merchant's share, queued after delivery, out to the merchant's MoMo wallet.</summary>
    public static class MomoPayTransferAfterDeliveryBgJob
    {
        /// <summary>
        /// A disbursement transfer of the net amount less what was refunded, then its status: a successful transfer settles the
        /// share, a failed one leaves it Failed (to be retried), one still pending waits in MoMoPayCallBackManager.PendingRequests for its Run.
        /// </summary>
        public static void Transfer(MomoPayTransferAfterDeliveryStatus transfer)
        {
            // Settled and held records (held by status or by a HoldReason) are refused before any
            // host call. A Transferred record that reaches this point is unsettled, as after the
            // pending branch below, so it returns without sending again.
            if (transfer.IsSettled)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.TransactionAlreadySetteled);
            }
            if (transfer.Status == MomoPayTransferAfterDeliveryStatusEum.Hold || transfer.HoldReason.HasValue)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.TransferOnHold);
            }
            if (transfer.Status == MomoPayTransferAfterDeliveryStatusEum.Transferred)
            {
                return;
            }
            // The payee is the merchant's linked MoMoPay account. A missing merchant, a missing
            // account id or a missing account all give InvalidMomoPayAccountData.
            var merchant = MerchantDBHelper.GetMerchant(transfer.MerchantRefId);
            var account = merchant?.MomoPayAccountId == null ? null : MomoPayAccountDbHelper.GetMomoPayAccount(merchant.MomoPayAccountId.Value);
            if (account == null)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.InvalidMomoPayAccountData);
            }
            var host = MWServer.Instance.HostsFactory.HostsList.FirstOrDefault(h => h.MessageFormat == MessageFormat.MoMoPay && h.BankId == transfer.BankId);
            if (host == null)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.HostNotExist);
            }
            // The currency must be in the cache, or First throws.
            var currency = CacheManager.Instance.CurrencyList.First(c => c.Id == transfer.CurrencyId);
            // Amount in minor units: for example, NetAmount 10000, RefundAmount 2000 and
            // RefundedCommissionAmount 100 give 7900. A null commission counts as 0.
            long amount = transfer.NetAmount - transfer.RefundAmount - transfer.RefundedCommissionAmount.GetValueOrDefault();
            // A new GUID for each attempt serves as the host request reference, the callback
            // record's id, the key of any pending entry and the SettlementTransactionId.
            var referenceId = Guid.NewGuid();
            var request = new TransferReq
            {
                amount = AmountConverter.ConvertFromPiaster(amount, currency.DecimalPlace).ToString(CultureInfo.InvariantCulture),
                currency = currency.Code,
                externalId = transfer.TransactionId.ToString(),
                payee = new Payer { partyIdType = "MSISDN", partyId = account.MomoPayMobileNumber },
                payerMessage = $"Settlement of transaction id {transfer.TransactionId}",
                payeeNote = $"Settlement of transaction id {transfer.TransactionId}"
            };
            var configurations = new MOMOPayConfigurations
            {
                TransactionType = MOMOPayConstants.MOMOPayTransactionType.MerchantTransfer,
                RequestReferenceId = referenceId.ToString()
            };
            var reply = (MOMOPayExternalRes)host.SendMessage(request, configurations);
            string state = null;
            // Only an Accepted reply leads to a second SendMessage with a null request and the
            // same configurations. A 200 reply there has its "status" field read as state; any
            // other path leaves state null.
            if (reply.ResponseCode == HttpStatusCode.Accepted)
            {
                reply = (MOMOPayExternalRes)host.SendMessage(null, configurations);
                state = reply.ResponseCode == HttpStatusCode.OK ? (string)JObject.Parse(reply.ResponseStr)["status"] : null;
            }
            var callBack = new MomoPayCallBackRequest
            {
                IdGuid = referenceId,
                CallBackType = (int)MomoPayCallBackTypes.MerchantTransfer,
                CallBackStatus = (int)MomoPayCallBackStatuses.Initiated,
                MobileNumber = account.MomoPayMobileNumber,
                HostRefId = host.HostRefId,
                RequestStr = JsonConvert.SerializeObject(request),
                ResponseStr = reply.ResponseStr,
                MerchantRefId = (int)transfer.MerchantRefId,
                TransactionId = transfer.TransactionId,
                TransactionAmount = amount
            };
            transfer.SettlementTransactionId = referenceId;
            // A null state and FAILED both finish unpaid, and only SUCCESSFUL settles. Any other
            // state marks the record Transferred without settling and queues a check 30 seconds
            // out when the host has ManualCheckStatus, otherwise 5 minutes out.
            if (state == null || state == "SUCCESSFUL" || state == "FAILED")
            {
                Finish(transfer, state == "SUCCESSFUL");
                callBack.CallBackStatus = (int)(transfer.IsSettled ? MomoPayCallBackStatuses.Processed : MomoPayCallBackStatuses.Failed);
            }
            else
            {
                transfer.Status = MomoPayTransferAfterDeliveryStatusEum.Transferred;
                MoMoPayCallBackManager.PendingRequests.TryAdd(referenceId, new PendingRequest
                {
                    RunTime = host.ManualCheckStatus ? DateTime.Now.AddSeconds(30) : DateTime.Now.AddMinutes(5),
                    CallBackType = callBack.CallBackType,
                    CallBackStatus = callBack.CallBackStatus,
                    MobileNumber = account.MomoPayMobileNumber,
                    HostId = host.HostID,
                    MerchantRefId = (int)transfer.MerchantRefId,
                    TransactionId = transfer.TransactionId,
                    TransactionAmount = amount
                });
            }
            // Both records are saved before the failure is thrown, so a Failed status and its
            // callback stay stored.
            MomoPayCallBackRequestDBHelper.SaveMomoPayCallBackRequest(callBack);
            MomoPayTransferAfterDeliveryStatusDbHelper.SaveMomoPayTransfetAfterDeliveryStatus(transfer);
            if (transfer.Status == MomoPayTransferAfterDeliveryStatusEum.Failed)
            {
                throw new SOLRANEXBusinessException(string.Format(MwServerConstants.MoMoTransferFailed, reply.ResponseStr));
            }
        }

        /// <summary>The end of a transfer: a paid one settles the share, one that failed is left Failed, to be retried.</summary>
        public static void Finish(MomoPayTransferAfterDeliveryStatus transfer, bool paid)
        {
            // Status and IsSettled move together. Only a paid transfer marks the transaction
            // settled, through both helpers.
            transfer.Status = paid ? MomoPayTransferAfterDeliveryStatusEum.Transferred : MomoPayTransferAfterDeliveryStatusEum.Failed;
            transfer.IsSettled = paid;
            if (paid)
            {
                AMSTransactionsDBHelper.SetSettled(transfer.TransactionId);
                MomoPaySettelmentAfterDeliveryDbHelper.SetSettled(transfer.TransactionId);
            }
        }
    }
}
