/*
 * Handles a request to pay in one of two ways, chosen by IsMoMoPay. The wallet path builds an
 * R2PRequest, signs it with the channel key and returns the wallet system's reply as it is. The
 * MoMo Pay path stores the master and share transactions first and then sends the request to the
 * bank's MoMo Pay host. It then records a callback and queues it in
 * MoMoPayCallBackManager.PendingRequests for the later status check. Failures on either path reach
 * the caller through FillErrorResponse, with a fixed connection message for unexpected errors.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages;
using Common.Message.CubeMessages.PayLink;
using Common.Message.IntegrationMessages.MOMOPay;
using Common.Message.IntegrationMessages.PWMS;
using Framework.Definitions;
using Framework.Manager;
using Newtonsoft.Json;
using SOLRANEX.DBHelper;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.PayLinkManagement;
using SOLRANEX.Security;
using SOLRANEX.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using Transaction = Common.DbPropertyLayer.Transaction;

namespace Framework.Core
{
    /// <summary>
    /// Sends a request to pay to a consumer's mobile: for a MoMo Pay merchant through MTN MoMo, for the others from the merchant's
    /// wallet through the wallet system (PWMS), signed with the channel key.
    /// </summary>
    public class R2PService : CubeOperationBase<R2PReq, R2PRes>
    {
        protected override void Execute(R2PReq requestParameter, R2PRes responseParameter)
        {
            // MoMo Pay merchants never reach the wallet request below.
            if (requestParameter.IsMoMoPay)
            {
                RequestToPayMoMo(requestParameter, responseParameter);
                return;
            }
            var request = new R2PRequest
            {
                ChannelId = CubePwmsChannelId,
                MID = requestParameter.MerchantId,
                TID = requestParameter.TerminalId,
                MobileNumber = requestParameter.MobileNumber,
                Amount = requestParameter.Amount,
                Currency = requestParameter.Currency,
                ISOQR = requestParameter.ISOQR,
                MerchantReference = requestParameter.MerchantReference,
                Tip = requestParameter.Tip,
                ConvenienceFeeFixed = requestParameter.ConvenienceFeeFixed,
                ConvenienceFeePercentage = requestParameter.ConvenienceFeePercentage,
                BillNumber = requestParameter.BillNumber,
                CustomerLabel = requestParameter.CustomerLabel,
                LoyaltyNumber = requestParameter.LoyaltyNumber,
                PurposeOfTransaction = requestParameter.PurposeOfTransaction,
                Validity = requestParameter.Validity,
                TxnId = requestParameter.TxnId,
                ConsumerMobileNumber = requestParameter.ConsumerMobileNumber,
                PayeeNote = requestParameter.PayeeNote,
                PayerMessage = requestParameter.PayerMessage
            };
            // Only amount, MID, TID and ChannelId are signed. Amount uses "N2" in the current
            // culture, e.g. 1234.5 becomes "1,234.50" under en-US, so the signed text depends on
            // the server's culture.
            var hashParameters = new Dictionary<string, string>
            {
                { SecureHashKeys.Amount.ToString(), request.Amount.ToString("N2") },
                { SecureHashKeys.MID.ToString(), request.MID },
                { SecureHashKeys.TID.ToString(), request.TID },
                { SecureHashKeys.ChannelId.ToString(), request.ChannelId.ToString() }
            };
            // SecureHash is set after the other fields and before serialization, so the logged
            // request carries it.
            request.SecureHash = SecureHash.GenerateSecureHash(SecureHashGenerator.ComposeData(hashParameters), CubePwmsSecretKey);
            responseParameter.ExternalRequest = ExternalRequest = JsonConvert.SerializeObject(request);
            // A null reply throws on the next lines and is reported as a connection error.
            var reply = PWMSCommunicator.Instance.SendRequest<R2PResponse>(request, PWMSCommunicatorActions.RequestToPay, RequestLanguage);
            responseParameter.ExternalResponse = ExternalResponse = JsonConvert.SerializeObject(reply);
            responseParameter.Message = reply.Message;
            responseParameter.ReceiverName = reply.ReceiverName;
            responseParameter.ReceiverScheme = reply.ReceiverScheme;
            responseParameter.MName = reply.MName;
            responseParameter.ISOQR = reply.ISOQR;
            responseParameter.SystemReference = reply.SystemReference;
            // The boolean reply is mapped to Success or Fail, and Message is copied either way.
            responseParameter.Success = reply.Success ? SuccessEnum.Success : SuccessEnum.Fail;
        }

        /// <summary>
        /// The request to pay of a MoMo Pay merchant: MTN MoMo, the MoMo Pay host of the merchant's bank, asks the consumer's number for
        /// the amount. Stored: the master transaction and, for each sub-merchant's share of a split payment (MomoPaySubMerchantsDataStr,
        /// major units), its transaction, AMSTransactions and MomoPaySettelmentAfterDelivery rows, all approved when MTN reports the
        /// request paid (MoMoPayCallBackManager.Run takes its PayToMerchant callback from PendingRequests).
        /// </summary>
        private void RequestToPayMoMo(R2PReq requestParameter, R2PRes responseParameter)
        {
            // The host must both use the MoMoPay format and belong to the caller's bank; with no
            // such host the call fails before anything is stored.
            var host = MWServer.Instance.HostsFactory.HostsList.FirstOrDefault(h => h.MessageFormat == MessageFormat.MoMoPay && h.BankId == requestParameter.CurrentUserBankId);
            if (host == null)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.HostNotExist);
            }
            // First throws when the currency id is unknown, and the caller sees that as a
            // connection error.
            var currency = CacheManager.Instance.CurrencyList.First(c => c.Id == requestParameter.Currency);
            // A null string is read as "{}" and a missing SubMerchantsData as an empty list, so a
            // plain payment has no shares. Merchant and terminal ids are parsed as decimals, and a
            // non-numeric id throws FormatException.
            var shares = (JsonConvert.DeserializeObject<MomoPaySubMerchantsData>(requestParameter.MomoPaySubMerchantsDataStr ?? "{}").SubMerchantsData
                ?? new List<MomoPaySubMerchantData>()).Select(s => new { Data = s, Merchant = MerchantDBHelper.GetMerchantByMerchantId(decimal.Parse(s.MerchantId)),
                    Terminal = TerminalDBHelper.GetTerminalByTerminalId(decimal.Parse(s.TerminalId)) }).ToList();
            // All shares are resolved before any row is saved, so a single unknown sub-merchant or
            // terminal stores nothing.
            if (shares.Any(s => s.Merchant == null || s.Terminal == null))
            {
                throw new SOLRANEXBusinessException(MwServerConstants.InvalidSubMerchant);
            }
            // Every row, master or share, is a PayLink purchase in the request currency, its
            // amount converted with currency.DecimalPlace.
            Func<int, int, decimal, long> save = (merchantRefId, terminalNodeId, amount) => TransactionDBHelper.SaveTransaction(new Transaction
            {
                MerchantRefId = merchantRefId,
                TerminalNodeId = terminalNodeId,
                TxnTypeId = TransactionTypes.Purchase,
                TransactionMethodId = (int)TrxnTypeMethodEnum.PayLink,
                Amount = AmountConverter.ConvertToLongPiaster(amount, currency.DecimalPlace),
                CurrencyId = currency.Id,
                Mobile = requestParameter.MobileNumber,
                MerchantReference = requestParameter.MerchantReference,
                HostRefId = host.HostRefId,
                Date = DateTime.Now
            });
            // The master is saved first because its id is needed as externalId and on each share.
            // It is also set as TransactionLogId, so the communication log links to it.
            long masterId = TransactionLogId = save(requestParameter.MerchantRefId, requestParameter.TerminalNodeId, requestParameter.Amount);
            foreach (var share in shares)
            {
                // Each share saves its own transaction through save, then a row that ties it to
                // the master and holds its amounts, each converted with the same decimal places.
                MomoPaySettelmentAfterDeliveryDbHelper.SaveShare(new MomoPaySettelmentAfterDelivery
                {
                    MasterTransactionId = masterId,
                    TransactionId = save(share.Merchant.MerchantRefId, share.Terminal.NodeId, share.Data.Amount),
                    MerchantRefId = share.Merchant.MerchantRefId,
                    TerminalNodeId = share.Terminal.NodeId,
                    Amount = AmountConverter.ConvertToLongPiaster(share.Data.Amount, currency.DecimalPlace),
                    DeliveryAmount = AmountConverter.ConvertToLongPiaster(share.Data.DeliveryAmount, currency.DecimalPlace),
                    LogisticFeesAmount = AmountConverter.ConvertToLongPiaster(share.Data.LogisticFees, currency.DecimalPlace),
                    CommissionAmount = AmountConverter.ConvertToLongPiaster(share.Data.CommissionAmount, currency.DecimalPlace),
                    DiscountAmount = AmountConverter.ConvertToLongPiaster(share.Data.Discount, currency.DecimalPlace)
                });
            }
            // One GUID identifies this request everywhere: the host's RequestReferenceId, the
            // callback's IdGuid and the PendingRequests key. It is also returned as MoMoPayR2PRef.
            var referenceId = Guid.NewGuid();
            // The amount is written with the invariant culture, so 1234.5 is sent as "1234.5"
            // whatever the server's culture. The payer is named by MSISDN, using the request's
            // MobileNumber.
            var request = new SendR2PReqMoMo
            {
                amount = requestParameter.Amount.ToString(CultureInfo.InvariantCulture),
                currency = currency.Code,
                externalId = masterId.ToString(),
                payer = new Payer { partyIdType = "MSISDN", partyId = requestParameter.MobileNumber },
                payerMessage = requestParameter.PayerMessage,
                payeeNote = requestParameter.PayeeNote
            };
            responseParameter.ExternalRequest = ExternalRequest = JsonConvert.SerializeObject(request);
            // The reply is cast to MOMOPayExternalRes, and any other type throws
            // InvalidCastException.
            var reply = (MOMOPayExternalRes)host.SendMessage(request, new MOMOPayConfigurations
            {
                TransactionType = MOMOPayConstants.MOMOPayTransactionType.R2P,
                RequestReferenceId = referenceId.ToString()
            });
            responseParameter.ExternalResponse = ExternalResponse = JsonConvert.SerializeObject(reply);
            // Only 202 Accepted counts as taken; any other status throws with the host's
            // ResponseStr as the message.
            if (reply.ResponseCode != HttpStatusCode.Accepted)
            {
                throw new SOLRANEXBusinessException(reply.ResponseStr);
            }
            // The callback row records the request sent, the master as both TransactionId and
            // MasterTransactionId, and the converted total.
            var callBack = new MomoPayCallBackRequest
            {
                IdGuid = referenceId,
                CallBackType = (int)MomoPayCallBackTypes.PayToMerchant,
                CallBackStatus = (int)MomoPayCallBackStatuses.Initiated,
                MobileNumber = requestParameter.MobileNumber,
                HostRefId = host.HostRefId,
                RequestStr = ExternalRequest,
                MerchantRefId = requestParameter.MerchantRefId,
                TerminalNodeId = requestParameter.TerminalNodeId,
                TransactionId = masterId,
                MasterTransactionId = masterId,
                MerchantReference = requestParameter.MerchantReference,
                TransactionAmount = AmountConverter.ConvertToLongPiaster(requestParameter.Amount, currency.DecimalPlace)
            };
            MomoPayCallBackRequestDBHelper.SaveMomoPayCallBackRequest(callBack);
            // Queued in memory for MoMoPayCallBackManager. A host with ManualCheckStatus is first
            // checked after 30 seconds, any other host after 5 minutes.
            MoMoPayCallBackManager.PendingRequests.TryAdd(referenceId, new PendingRequest
            {
                RunTime = host.ManualCheckStatus ? DateTime.Now.AddSeconds(30) : DateTime.Now.AddMinutes(5),
                CallBackType = callBack.CallBackType,
                CallBackStatus = callBack.CallBackStatus,
                MobileNumber = callBack.MobileNumber,
                HostId = host.HostID,
                MerchantRefId = requestParameter.MerchantRefId,
                TerminalNodeId = requestParameter.TerminalNodeId,
                TransactionId = masterId,
                MasterTransactionId = masterId,
                MerchantReference = requestParameter.MerchantReference,
                TransactionAmount = callBack.TransactionAmount.Value
            });
            responseParameter.MoMoPayR2PRef = referenceId.ToString();
            responseParameter.SystemReference = masterId;
            responseParameter.Success = SuccessEnum.Success;
        }

        /// <summary>
        /// The base fills the error response first. Message then keeps a SOLRANEXException's text
        /// and is otherwise replaced by ServerConnectionError, so the ticket text the base wrote is
        /// not shown.
        /// </summary>
        protected override void FillErrorResponse(R2PRes responseParameter, Exception ex)
        {
            base.FillErrorResponse(responseParameter, ex);
            responseParameter.Message = ex is SOLRANEXException ? ex.Message : MwServerConstants.ServerConnectionError;
        }
    }
}
