/*
 * Validates and carries out a refund of a MoMoPay master transaction whose money was split across
 * sub-merchants. BeforeExecute checks the request, the requesting merchant, the master
 * transaction, its host and each sub-merchant's amounts against that sub-merchant's
 * settlement-after-delivery row minus earlier refunds, collecting the accepted sub-merchants.
 * ExecuteInternal logs the request and routes on the master host's message format: MoMo
 * transactions go either to a transfer/R2P path or to a refund-API path, chosen by bank
 * configuration, and other transactions go to a card refund or R2P. Each path loops over the
 * items, writes into the shared response and stops at the first failed item. Asynchronous R2P and
 * transfer requests are stored as pending callbacks, both in the database and in
 * MoMoPayCallBackManager.PendingRequests. The fields are filled in BeforeExecute and read by every
 * later method, so the later methods rely on it having run first.
 */
using System;
using System.Linq;
using Common.Message.MoMoPayManagement;
using Common.Constants;
using Framework.Core;
using Common.Exceptions;
using SOLRANEX.DBHelper;
using Newtonsoft.Json;
using Common.DbPropertyLayer;
using Common.Message.IntegrationMessages.MOMOPay;
using System.Collections.Generic;
using Common.Message.CubeMessages.PayLink;
using System.Net;
using SOLRANEX.Utilities;
using SOLRANEX.HostsCommunicatorEngine;
using Framework.Manager;
using System.Collections.Concurrent;
using Transaction = Common.DbPropertyLayer.Transaction;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>
    /// Generic over request and response types that derive from the refund transfer messages; the
    /// private fields carry per-request state from validation into execution.
    /// </summary>
    public class MomoPayRefundTransferService<T, R> : PayLinkOperationBase<T, R>
    where T : MomoPayRefundTransferReq, new()
    where R : MomoPayRefundTransferRes, new()
    {
        /// <summary>
        /// Sub-merchants that passed every check in BeforeExecute, one entry per request item, so a
        /// merchant listed twice is added twice; execution methods take the first entry with a
        /// matching MerchantId.
        /// </summary>
        private List<CachedMerchant> merchantList = new List<CachedMerchant>();

        /// <summary>
        /// Host of the master transaction, matched by HostRefId; its MessageFormat picks the MoMo
        /// or card path. R2pFromSubMerchant and TransferFromMerchant declare a local host that
        /// hides this field.
        /// </summary>
        private HostsCommunicator host = null;

        private Transaction masterTransaction = null;

        /// <summary>
        /// Settlement-after-delivery rows of the master transaction. Each request item is matched
        /// to one row by MerchantRefId, master transaction id, IsRefund false and a non-null
        /// DeliveryOriginalId, with the same predicate in every method.
        /// </summary>
        private List<MomoPaySettelmentAfterDelivery> momoPaySettelmentAfterDeliveryTxns = null;

        /// <summary>
        /// Id returned by the communication log save; the second save in ExecuteInternal's catch
        /// overwrites it.
        /// </summary>
        private long currCommunicationLogId = 0;

        /// <summary>
        /// Decimal places of the master transaction's currency. It is cast with (int) at every use,
        /// so it must be set before amounts are converted.
        /// </summary>
        private int? decimalFraction = null;

        /// <summary>
        /// Each failed check throws SOLRANEXBusinessException with a MwServerConstants code. Apart
        /// from reads, the only state this method changes is the fields and merchantList.
        /// </summary>
        protected override void BeforeExecute(T requestParameter, R responseParameter)
        {
           
            // Fills the inherited bankId, which RefundMomoTransaction later uses to read bank
            // configuration.
            base.ValidateTerminalWithMerchant(requestParameter, out bankId);
            // With a divisor of 1, x % 1 is the fractional part, so the checks below reject any
            // non-whole value: 2.50 % 1 = 0.50, which is greater than 0.
            int convertAmountIntoPiasterDuration = 1;

            if (requestParameter == null)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.InvalidRequest);
            }

            // TransactionId is nullable; this check allows the (long) cast when the master
            // transaction is loaded.
            if (requestParameter.TransactionId == null)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.InvalidTransaction);
            }

            if (!requestParameter.RefundMerchants.Any())
            {
                throw new SOLRANEXBusinessException(MwServerConstants.InvalidRequest);
            }

            if (requestMerchant == null)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.InvalidMerchant);
            }

            // The MomoPayAccountId checked here is cast to long when the master account is read.
            if (!requestMerchant.IsMoMoPay || requestMerchant.MomoPayAccountId == null)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.InvalidMomoPayAccountData);
            }

            // Only an explicit true allows refunds.
            if (requestMerchant.CanRefund != true)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.MerchantDoesnotAllowRefund);
            }

            masterTransaction = TransactionDBHelper.GetTransaction((long)requestParameter.TransactionId);

            if (masterTransaction == null)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.TransactionNotFound);
            }

            // A null response code is also refused; only a master transaction that ended with
            // ValidRequest can be refunded.
            if (masterTransaction.ResponseCode == null || masterTransaction.ResponseCode != (int)MwServerResponseCode.ValidRequest)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.TransactionIsNotValidToRefund);
            }

            decimalFraction = Framework.Core.CurrencyManagement.GetDecimalFraction(masterTransaction.CurrencyId);

            // Chosen by the master transaction's HostRefId, not by bank, unlike the hosts the R2P
            // and transfer methods pick.
            host = MWServer.Instance.HostsFactory.HostsList.FirstOrDefault(x => x.HostRefId == masterTransaction.HostRefId);

            if (host == null)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.HostNotExist);
            }

            momoPaySettelmentAfterDeliveryTxns = MomoPaySettelmentAfterDeliveryDbHelper.GetAllMasterTransactionSubMerchantsData(masterTransaction.ID);

            // An empty row list means there is nothing to refund against.
            if (momoPaySettelmentAfterDeliveryTxns != null && !momoPaySettelmentAfterDeliveryTxns.Any())
            {
                throw new SOLRANEXBusinessException(MwServerConstants.InvalidTransaction);
            }

            // If the bank's NotAllowedForPts value is missing or not a boolean, TryParse yields
            // false and fractional amounts stay allowed. With "true", a request Amount of 10.50
            // gives 0.50 and is rejected.
            bool.TryParse(Framework.Manager.SysConfigurationManager.GetConfParameterValue(Common.Constants.ConfParameterConstants.NotAllowedForPts, requestMerchant.BankId), out bool isNotAllowForPts);
            if (isNotAllowForPts)
            {
                if (requestParameter.Amount % 1 > 0)
                    throw new SOLRANEXBusinessException(MwServerConstants.NotAlowedForFractionalAmount);
            }

            if(requestParameter.RefundMerchants?.Any()==true)
            {
                var masterMerchantConfig = MomoPayAccountDbHelper.GetMomoPayAccount((long)requestMerchant.MomoPayAccountId);
                foreach (var item in requestParameter.RefundMerchants)
                {
                    // A null DeliveryAmount or LogisticFees makes the lifted comparison false, so
                    // null fees pass; zero fees also pass, but Amount must be above zero.
                    if (item.Amount <= 0 || item.DeliveryAmount < 0 || item.LogisticFees < 0)
                    {
                        throw new SOLRANEXBusinessException(MwServerConstants.InvalidAmount);
                    }
                    if (isNotAllowForPts)
                    {
                        if (((item.Amount % 1 > 0) ||
                            (item.DeliveryAmount ?? 0) % convertAmountIntoPiasterDuration > 0 ||
                            (item.LogisticFees ?? 0) % convertAmountIntoPiasterDuration > 0))
                            throw new SOLRANEXBusinessException(MwServerConstants.NotAlowedForFractionalAmount);
                    }
                    // Sub-merchants come from the in-memory merchant cache and must be MoMoPay
                    // with an account id, which is cast to long next.
                    var subMerchant = CacheManager.Instance.MerchantList.FirstOrDefault(x => x.MerchantId == item.MerchantId);
                    if(subMerchant==null
                        || !subMerchant.IsMomoPay
                        || subMerchant.MomoPayAccountId == null)
                    {
                        throw new SOLRANEXBusinessException(MwServerConstants.InvalidSubMerchant);
                    }
                    var submerchantMomoPayAccount = MomoPayAccountDbHelper.GetMomoPayAccount((long)subMerchant.MomoPayAccountId);
                    // Only an ordinary account can be refunded from; master, delivery,
                    // logistic-fees and commission accounts are refused.
                    if ((submerchantMomoPayAccount.IsMaster || submerchantMomoPayAccount.IsDelivery || submerchantMomoPayAccount.IsLogisticFees) || submerchantMomoPayAccount.IsCommission)
                    {
                        throw new SOLRANEXBusinessException(MwServerConstants.InvalidSubMerchant);
                    }
                    var momoPaySettlementAfterDeliveryTxn = momoPaySettelmentAfterDeliveryTxns.FirstOrDefault(x =>
                        x.MerchantRefId == subMerchant.MerchantRefId &&
                        x.MasterTransactionId == masterTransaction.ID &&
                        x.IsRefund == false &&
                        x.DeliveryOriginalId != null);
                    // No matching row, for example when the merchant's only row is already a
                    // refund or has no DeliveryOriginalId, ends validation with
                    // TransactionNotFound.
                    if (momoPaySettlementAfterDeliveryTxn == null)
                    {
                        throw new SOLRANEXBusinessException(MwServerConstants.TransactionNotFound);
                    }
                    // Once the row is settled, only Amount may be refunded; a positive delivery
                    // amount or logistic fee is refused here and in the next check.
                    if (momoPaySettlementAfterDeliveryTxn.IsSettled && item.DeliveryAmount > 0)
                    {
                        throw new SOLRANEXBusinessException(MwServerConstants.UnableToRefundDeliveryAmount);
                    }
                    if (momoPaySettlementAfterDeliveryTxn.IsSettled && item.LogisticFees > 0)
                    {
                        throw new SOLRANEXBusinessException(MwServerConstants.UnableToRefundLogisticFees);
                    }
                    // Earlier refunds are rows linked to this settlement row by its Id; their
                    // totals shrink what can still be refunded.
                    var previousRefundTransactions = MomoPaySettelmentAfterDeliveryDbHelper.GetSettelmentAfterDeliveryTransactionsByOriginalId(momoPaySettlementAfterDeliveryTxn.Id);
                    {
                        // Remaining = original amount minus what was already refunded, compared in
                        // minor units with every entry of this sub-merchant in the request. Example
                        // with 2 decimals: original 10000 and refunded 3000 leave 7000, so a request
                        // of 80.00 (8000) is rejected.
                        var merchantItems = requestParameter.RefundMerchants.Where(x => x.MerchantId == item.MerchantId);
                        // A null result from the helper counts as nothing refunded yet.
                        var sumOfAmounts = previousRefundTransactions?.Sum(x => x.Amount) ?? 0;
                        // All request entries for this merchant are summed, so two entries of
                        // 30.00 count as 60.00 and the check is repeated once per entry with the
                        // same total.
                        var converterAmount = AmountConverter.ConvertToPiaster(merchantItems.Sum(x => x.Amount), (int)decimalFraction);
                        if (converterAmount > (momoPaySettlementAfterDeliveryTxn.Amount - sumOfAmounts))
                        {
                            throw new SOLRANEXBusinessException(MwServerConstants.InvalidAmount);
                        }
                        // The delivery and logistic-fee limits apply only before settlement, since
                        // settled rows already refused those fees above.
                        if (!momoPaySettlementAfterDeliveryTxn.IsSettled)
                        {
                            // Example with 2 decimals: stored DeliveryAmount 1500, with 500
                            // already refunded, leaves 1000; a request of 12.00 converts to 1200
                            // and is rejected.
                            if (item.DeliveryAmount != null && item.DeliveryAmount > 0)
                            {
                                var sumOfDeliveryAmounts = previousRefundTransactions?.Sum(x => x.DeliveryAmount) ?? 0;

                                var converterDeliveryAmount = AmountConverter.ConvertToPiaster(merchantItems.Sum(x => x.DeliveryAmount), (int)decimalFraction);
                                if (converterDeliveryAmount > (momoPaySettlementAfterDeliveryTxn.DeliveryAmount - sumOfDeliveryAmounts))
                                {
                                    throw new SOLRANEXBusinessException(MwServerConstants.InvalidAmount);
                                }
                            }
                            if (item.LogisticFees != null && item.LogisticFees > 0)
                            {
                                var sumOfLogisticFeesAmounts = previousRefundTransactions?.Sum(x => x.LogisticFeesAmount) ?? 0;

                                var converterLogisticFeesAmount = AmountConverter.ConvertToPiaster(merchantItems.Sum(x => x.LogisticFees), (int)decimalFraction);
                                if (converterLogisticFeesAmount > (momoPaySettlementAfterDeliveryTxn.LogisticFeesAmount - sumOfLogisticFeesAmounts))
                                {
                                    throw new SOLRANEXBusinessException(MwServerConstants.InvalidAmount);
                                }
                            }
                        }
                    }
                    // Added only after every check for this item has passed, so the execution
                    // methods find only validated sub-merchants.
                    merchantList.Add(subMerchant);
                }
            }
        }

        /// <summary>
        /// The request and initial response are serialized and logged before any host call, so the
        /// request is recorded even if a path throws.
        /// </summary>
        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            try
            {
                InternalRequest = JsonConvert.SerializeObject(requestParameter);
                InternalResponse = JsonConvert.SerializeObject(responseParameter);
                base.SaveCommunicationLogsAndExceptionLogs(FillCommunicationLogObj(requestParameter), out currCommunicationLogId);

                // Each path walks RefundMerchants in request order and shares one
                // responseParameter.
                if (requestParameter.RefundMerchants?.Any() == true)
                {
                    if(host.MessageFormat==MessageFormat.MoMoPay)
                    {
                        RefundMomoTransaction(requestParameter, responseParameter);
                    }
                    else
                    {
                        RefundCardTransactions(requestParameter, responseParameter);
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the exception is recorded, the response is serialized again to
                // capture whatever a path had set, a second log is saved, and the exception is
                // rethrown to the caller.
                ListExceptionDetails.Add(new ExceptionDetails(ex, null));
                InternalResponse = JsonConvert.SerializeObject(responseParameter);
                base.SaveCommunicationLogsAndExceptionLogs(FillCommunicationLogObj(requestParameter), out currCommunicationLogId);
                throw ex;
            }
        }

        private void RefundMomoTransaction(T requestParameter, R responseParameter)
        {
            // The bank's EnableMomoRefundUsingR2p value picks the path; a missing or invalid value
            // parses to false and uses the refund API.
            bool.TryParse(SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.EnableMomoRefundUsingR2p, bankId), out bool isRefundUsingTransferApi);
            if (isRefundUsingTransferApi)
            {
                RefundUsingTransfer(requestParameter, responseParameter);
            }
            else
            {
                RefundUsingRefundAPI(requestParameter, responseParameter);
            }
        }

        /// <summary>
        /// Each item overwrites responseParameter and one that fails stops the loop, so the response
        /// describes the failed item or, when all went through, the last item processed.
        /// </summary>
        private void RefundUsingRefundAPI(T requestParameter, R responseParameter)
        {
            // use refund API
            foreach (var item in requestParameter.RefundMerchants)
            {
                try
                {
                    // An item without a validated merchant or matching row is skipped with
                    // continue, which leaves the response as the previous item set it.
                    var subMerchant = merchantList.FirstOrDefault(x => x.MerchantId == item.MerchantId);
                    if (subMerchant == null)
                    {
                        continue;
                    }

                    var momoPaySettlementAfterDeliveryTxn = momoPaySettelmentAfterDeliveryTxns.FirstOrDefault(x =>
                        x.MerchantRefId == subMerchant.MerchantRefId &&
                        x.MasterTransactionId == requestParameter.TransactionId &&
                        x.IsRefund == false &&
                        x.DeliveryOriginalId != null);
                    if (momoPaySettlementAfterDeliveryTxn == null)
                    {
                        continue;
                    }

                    // Settled rows, and unsettled rows with a transfer-after-delivery status for
                    // the child transaction, are pulled back by R2P; only rows with neither go
                    // through the refund API.
                    if (momoPaySettlementAfterDeliveryTxn.IsSettled)
                    {
                        R2pFromSubMerchant(momoPaySettlementAfterDeliveryTxn, item, responseParameter, true);
                    }
                    else
                    {
                        // A null child TransactionId is looked up as 0.
                        var transferAfterDeliveryStatus = MomoPayTransferAfterDeliveryStatusDbHelper.GetByTxnId(momoPaySettlementAfterDeliveryTxn.TransactionId.GetValueOrDefault());
                        if(transferAfterDeliveryStatus!= null)
                        {
                            R2pFromSubMerchant(momoPaySettlementAfterDeliveryTxn, item, responseParameter, true);
                        }
                        else
                        {
                            CallRefundAPI(momoPaySettlementAfterDeliveryTxn, item, responseParameter);
                        }
                    }
                    if (!responseParameter.Success) break;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Reloads the master transaction from the row, takes the currency from the cache, and
        /// requires a non-failed PayToMerchant callback. It then delegates to MomoPayRefundService,
        /// copying only Success and ReferenceId into the response.
        /// </summary>
        private void CallRefundAPI(MomoPaySettelmentAfterDelivery momoPaySettelmentAfterDelivery, RefundMerchant item, R responseParameter)
        {
            try
            {
                var masterTransaction = TransactionDBHelper.GetTransaction(momoPaySettelmentAfterDelivery.MasterTransactionId);
                if (masterTransaction == null)
                {
                    throw new SOLRANEXBusinessException($"Master transaction not found for id: {momoPaySettelmentAfterDelivery.MasterTransactionId}");
                }

                // Conversion here uses the cached currency's DecimalPlace rather than the
                // decimalFraction field.
                var currency = CacheManager.Instance.CurrencyList.FirstOrDefault(s => s.Id == masterTransaction.CurrencyId);
                if (currency == null)
                {
                    throw new SOLRANEXBusinessException($"Currency not found for id: {masterTransaction.CurrencyId}");
                }

                // The callback of the original payment to the merchant supplies IdGuid, which is
                // sent as ReferenceForR2P to tie the refund to that payment.
                var callBackRequest = MomoPayCallBackRequestDBHelper.GetNotFailedMomoPayCallBackByTransactionIdAndCallBackType(momoPaySettelmentAfterDelivery.MasterTransactionId, (int)MomoPayCallBackTypes.PayToMerchant);
                if(callBackRequest==null)
                {
                    throw new SOLRANEXBusinessException($"Callback request not found for transaction id: {momoPaySettelmentAfterDelivery.TransactionId} and type: R2P");
                }

                //Refund with same ID
                var refundService = new MomoPayRefundService();
                // Amounts go in long minor units: 12.34 with 2 decimal places becomes 1234, and
                // null fees are passed to the converter as they are.
                var res = refundService.ExecuteOperation(new MomoPayRefundServiceReq
                {
                    MasterTransactionId = masterTransaction.ID,
                    TransactionId = momoPaySettelmentAfterDelivery.TransactionId.GetValueOrDefault(),
                    MerchantRefId = momoPaySettelmentAfterDelivery.MerchantRefId,
                    TerminalNodeId = momoPaySettelmentAfterDelivery.TerminalNodeId,
                    TransactionAmount = AmountConverter.ConvertToLongPiaster(item.Amount,currency.DecimalPlace),
                    TransactionDeliveryAmount = AmountConverter.ConvertToLongPiaster(item.DeliveryAmount, currency.DecimalPlace),
                    TransactionLogisticFees = AmountConverter.ConvertToLongPiaster(item.LogisticFees, currency.DecimalPlace),
                    ReferenceForR2P = callBackRequest.IdGuid,
                });

                responseParameter.Success = res.Success;
                responseParameter.ReferenceId = res.ReferenceId.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Unsettled rows with no transfer-after-delivery status are paid back by a transfer from
        /// the master merchant; every other row is pulled back from the sub-merchant by R2P.
        /// </summary>
        private void RefundUsingTransfer(T requestParameter, R responseParameter)
        {
            foreach (var item in requestParameter.RefundMerchants)
            {
                // Items are not skipped here, so this path relies on BeforeExecute having
                // validated and matched every item.
                var subMerchant = merchantList.FirstOrDefault(x => x.MerchantId == item.MerchantId);
                var momoPaySettlementAfterDeliveryTxn = momoPaySettelmentAfterDeliveryTxns.FirstOrDefault(x =>
                    x.MerchantRefId == subMerchant.MerchantRefId &&
                    x.MasterTransactionId == requestParameter.TransactionId &&
                    x.IsRefund == false &&
                    x.DeliveryOriginalId != null);
                // A null child TransactionId is looked up as 0.
                var transferAfterDeliveryStatus = MomoPayTransferAfterDeliveryStatusDbHelper.GetByTxnId(momoPaySettlementAfterDeliveryTxn.TransactionId.GetValueOrDefault());
                if (momoPaySettlementAfterDeliveryTxn.IsSettled==false && transferAfterDeliveryStatus==null)
                {
                    //transfer
                    TransferFromMerchant(momoPaySettlementAfterDeliveryTxn, item, responseParameter);
                }
                else
                {
                    //r2p
                    R2pFromSubMerchant(momoPaySettlementAfterDeliveryTxn, item, responseParameter);
                }
                // A failed item stops the refund, so no later item shows it as a success.
                if (!responseParameter.Success) break;
            }
        }

        /// <summary>
        /// Requests money back from the sub-merchant's MoMo wallet: the payer is the sub-merchant
        /// account's mobile number, and externalId is the child transaction id. The callRefundAPI
        /// flag is accepted but not read in this body.
        /// </summary>
        private void R2pFromSubMerchant(MomoPaySettelmentAfterDelivery momoPaySettlementAfterDeliveryTxn, RefundMerchant item, R responseParameter, bool callRefundAPI = false)
        {
            var childTransaction = TransactionDBHelper.GetTransaction((long)momoPaySettlementAfterDeliveryTxn.TransactionId);

            var childMerchant = merchantList.FirstOrDefault(x => x.MerchantId == item.MerchantId);
            var subAccount = MomoPayAccountDbHelper.GetMomoPayAccount((long)childMerchant.MomoPayAccountId);
            // The MoMo host is picked by the child merchant's bank, not by the master
            // transaction's HostRefId.
            HostsCommunicator host = MWServer.Instance.HostsFactory?.HostsList?.FirstOrDefault(s => s.MessageFormat == MessageFormat.MoMoPay && s.BankId == childMerchant.BankId);

            if (host != null)
            {
                var currency = CacheManager.Instance.CurrencyList.FirstOrDefault(s => s.Id == childTransaction.CurrencyId);
                // This GUID becomes the RequestReferenceId sent to the host, the callback IdGuid,
                // the pending-request key and the returned ReferenceId, linking the later callback
                // to this request.
                var requestReferenceId = Guid.NewGuid();
                MOMOPayConfigurations additionalConfigurationsR2P = new MOMOPayConfigurations
                {
                    TransactionType = MOMOPayConstants.MOMOPayTransactionType.R2P,
                    RequestReferenceId = requestReferenceId.ToString()
                };
                ExternalRequest = JsonConvert.SerializeObject(additionalConfigurationsR2P);
                // Only item.Amount is requested, as a decimal string with no conversion; delivery
                // and logistic fees are not part of an R2P.
                SendR2PReqMoMo reqAction = new SendR2PReqMoMo
                {
                    amount = item.Amount.ToString(),
                    currency = currency?.Describtion,
                    externalId = childTransaction.ID.ToString(),
                    payer = new Payer
                    {
                        partyIdType = "MSISDN",
                        partyId = subAccount.MomoPayMobileNumber,
                    },
                    payeeNote = item.Amount.ToString(),
                    payerMessage = $"R2P for transaction id {momoPaySettlementAfterDeliveryTxn.TransactionId} with amount {item.Amount} and URN {childTransaction.URN}"
                };
                ExternalRequest = JsonConvert.SerializeObject(reqAction);
                // The as cast gives null for a missing or differently typed result, which fails
                // the same way as a non-202 reply.
                var res = host.SendMessage(reqAction, additionalConfigurationsR2P) as MOMOPayExternalRes;
                ExternalResponse = JsonConvert.SerializeObject(res);
                if (res == null)
                {
                    responseParameter.Success = false;
                    responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.CombinationServerNeverReady);
                }
                else
                {
                    // Only HTTP 202 Accepted counts, because the final outcome arrives later
                    // through the callback.
                    if (res.ResponseCode != HttpStatusCode.Accepted)
                    {
                        responseParameter.Success = false;
                        responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.CombinationServerNeverReady);
                    }
                    else
                    {
                        // Stored as a pending TransferFromMerchant callback, with the serialized
                        // R2P body in RequestStr and Amount in minor units.
                        MomoPayCallBackRequest momoPayCallBackRequest = new MomoPayCallBackRequest
                        {
                            IdGuid = requestReferenceId,
                            CallBackType = MOMOPayConstants.MomoPayCallBackRequestType.TransferFromMerchant,
                            CallBackStatus = MOMOPayConstants.MomoPayCallBackRequestStatus.Pending,
                            TransactionId = (long)momoPaySettlementAfterDeliveryTxn.TransactionId,
                            MasterTransactionId = momoPaySettlementAfterDeliveryTxn.MasterTransactionId,
                            MerchantRefId = childMerchant.MerchantRefId,
                            RequestStr = ExternalRequest,
                            TerminalNodeId = childTransaction.TerminalNodeId,
                            HostRefId = host.HostRefId,
                            MobileNumber = subAccount.MomoPayMobileNumber,
                            TransactionAmount = AmountConverter.ConvertToLongPiaster(item.Amount, currency.DecimalPlace),
                            MerchantReference = childTransaction.URN,
                        };

                        // After the database row is saved, the same request is queued in memory
                        // for a status check: 30 seconds later when the host uses
                        // ManualCheckStatus, otherwise 5 minutes later. The GUID key is new, so
                        // TryAdd adds a fresh entry.
                        MomoPayCallBackRequestDBHelper.SaveMomoPayCallBackRequest(momoPayCallBackRequest);
                        //prepare data to handle callBack
                        MoMoPayCallBackManager.PendingRequests.TryAdd(requestReferenceId, new PendingRequest()
                        {
                            RunTime = host.ManualCheckStatus ? DateTime.Now.AddSeconds(30) : DateTime.Now.AddMinutes(5),
                            CallBackType = MOMOPayConstants.MomoPayCallBackRequestType.TransferFromMerchant,
                            CallBackStatus = MOMOPayConstants.MomoPayCallBackRequestStatus.Pending,
                            TransactionId = (long)momoPaySettlementAfterDeliveryTxn.TransactionId,
                            MasterTransactionId = momoPaySettlementAfterDeliveryTxn.MasterTransactionId,
                            MerchantRefId = childMerchant.MerchantRefId,
                            TerminalNodeId = childTransaction.TerminalNodeId,
                            HostId = host.HostID,
                            MobileNumber = subAccount.MomoPayMobileNumber,
                            TransactionAmount = AmountConverter.ConvertToLongPiaster(item.Amount, currency.DecimalPlace),
                            MerchantReference = childTransaction.URN,
                        });
                        // Success here means the host accepted the request and a status check is
                        // pending, not that money has moved.
                        responseParameter.Success = true;
                        responseParameter.ReferenceId = requestReferenceId.ToString();
                        responseParameter.TransactionId = momoPaySettlementAfterDeliveryTxn.TransactionId.ToString();
                        responseParameter.Message = "R2P request successfully occurred for child merchant and waiting for status check";
                    }
                }
            }
        }

        /// <summary>
        /// Sends the item's total from the master merchant's MoMo account to the customer's mobile
        /// on the master transaction, then registers a pending TransferFromMasterMerchant callback.
        /// </summary>
        private void TransferFromMerchant(MomoPaySettelmentAfterDelivery momoPaySettelmentAfterDelivery, RefundMerchant item, R responseParameter)
        {
            var masterTransaction = TransactionDBHelper.GetTransaction(momoPaySettelmentAfterDelivery.MasterTransactionId);

            // The MoMo host is picked by the requesting merchant's bank.
            HostsCommunicator host = MWServer.Instance.HostsFactory?.HostsList?.Where(s => s.MessageFormat == MessageFormat.MoMoPay)?.Where(s => s.BankId == requestMerchant.BankId)?.FirstOrDefault();
            if (host != null)
            {
                var currency = CacheManager.Instance.CurrencyList.FirstOrDefault(s => s.Id == masterTransaction.CurrencyId);
                var requestReferenceId = Guid.NewGuid();

               
                MOMOPayConfigurations additionalConfigurationsTransfer = new MOMOPayConfigurations
                {
                    TransactionType = MOMOPayConstants.MOMOPayTransactionType.Transfer,
                    RequestReferenceId = requestReferenceId.ToString()
                };
                // The amount and both fees are sent whole. Example: 10.75 + 2.50 + 0 = 13.25 is sent as 13.25.
                decimal amount = item.Amount
                    + (item.DeliveryAmount ?? 0)
                    + (item.LogisticFees ?? 0);

                // The payee is the customer's mobile from the master transaction; externalId is
                // the master transaction id.
                TransferReq transferRequestToRecieveCash = new TransferReq
                {
                    amount = amount.ToString(),
                    currency = currency?.Describtion,
                    externalId = masterTransaction.ID.ToString(),
                    payee = new Payer
                    {
                        partyId = masterTransaction.Mobile,
                        partyIdType = "MSISDN"
                    },
                    payeeNote = amount.ToString(),
                    payerMessage = $"Transfer for transaction id {momoPaySettelmentAfterDelivery.TransactionId} with total amount {amount} and net amount {amount} original trx ID {masterTransaction.ID}  URN {masterTransaction.URN}"
                };

                ExternalRequest = JsonConvert.SerializeObject(transferRequestToRecieveCash);
                // The message type and format of the chosen host are recorded with the request.
                MessageTypeId = (int)host.MessageType;
                MessageFormatId = (int)host.MessageFormat;
                var res = host.SendMessage(transferRequestToRecieveCash, additionalConfigurationsTransfer);
                ExternalResponse = JsonConvert.SerializeObject(res);
                // A direct cast: a null result passes through to the check below, but a result of
                // another type throws InvalidCastException.
                var responseTransfer = (MOMOPayExternalRes)res;
                // Unlike R2P, a failed transfer throws after filling the response, so the loop in
                // RefundUsingTransfer ends by exception and ExecuteInternal's catch logs the
                // filled response.
                if (responseTransfer == null || responseTransfer.ResponseCode != HttpStatusCode.Accepted)
                {
                    responseParameter.Success = false;
                    responseParameter.TransactionId = masterTransaction.ID.ToString();
                    responseParameter.ReferenceId = requestReferenceId.ToString();
                    responseParameter.Message = "Error while transfer amount from master merchant to customer";
                    throw new SOLRANEXException(MwServerConstants.ErrorInReadingMessageFromServer);
                }

                // The total and each fee are stored separately in minor units: a 13.25 total with
                // a 2.50 fee and 2 decimals gives 1325 and 250.
                MomoPayCallBackRequest momoPayCallBackRequestTransferFromMasterMerchant = new MomoPayCallBackRequest
                {
                    IdGuid = requestReferenceId,
                    CallBackType = MOMOPayConstants.MomoPayCallBackRequestType.TransferFromMasterMerchant,
                    CallBackStatus = MOMOPayConstants.MomoPayCallBackRequestStatus.Pending,
                    MerchantRefId = requestMerchant.MerchantRefId,
                    RequestStr = ExternalRequest,
                    TerminalNodeId = masterTransaction.TerminalNodeId,
                    MobileNumber = masterTransaction.Mobile,
                    TransactionId = momoPaySettelmentAfterDelivery.TransactionId,
                    HostRefId = host.HostRefId,
                    TransactionAmount = long.Parse(AmountConverter.ConvertToPiaster(amount, currency.DecimalPlace).ToString()),
                    MasterTransactionId = masterTransaction.ID,
                    MerchantReference = masterTransaction.URN,
                    TransactionLogisticFees = long.Parse(AmountConverter.ConvertToPiaster(item.LogisticFees, currency.DecimalPlace).ToString()),
                    TransactionDeliveryAmount = long.Parse(AmountConverter.ConvertToPiaster(item.DeliveryAmount, currency.DecimalPlace).ToString()),
                };
                MomoPayCallBackRequestDBHelper.SaveMomoPayCallBackRequest(momoPayCallBackRequestTransferFromMasterMerchant);

                // This queued status check always runs 5 minutes later, whatever the host's
                // ManualCheckStatus is.
                MoMoPayCallBackManager.PendingRequests.TryAdd(requestReferenceId, new PendingRequest()
                {
                    RunTime = DateTime.Now.AddMinutes(5),
                    CallBackType = MOMOPayConstants.MomoPayCallBackRequestType.TransferFromMasterMerchant,
                    CallBackStatus = MOMOPayConstants.MomoPayCallBackRequestStatus.Pending,
                    MerchantRefId = requestMerchant.MerchantRefId,
                    TerminalNodeId = masterTransaction.TerminalNodeId,
                    MobileNumber = masterTransaction.Mobile,
                    TransactionId = momoPaySettelmentAfterDelivery.TransactionId,
                    HostId = host.HostID,
                    TransactionAmount = AmountConverter.ConvertToLongPiaster(amount, currency.DecimalPlace),
                    MasterTransactionId = masterTransaction.ID,
                    MerchantReference = masterTransaction.URN,
                    TransactionLogisticFees = AmountConverter.ConvertToLongPiaster(item.LogisticFees, currency.DecimalPlace),
                    TransactionDeliveryAmount = AmountConverter.ConvertToLongPiaster(item.DeliveryAmount, currency.DecimalPlace),
                });

                // Success means the transfer was accepted and is waiting for its status.
                responseParameter.Success = true;
                responseParameter.TransactionId = masterTransaction.ID.ToString();
                responseParameter.Message = "Amount transfered from master merchant and waiting for status";
                responseParameter.ReferenceId = requestReferenceId.ToString();
            }
        }

        /// <summary>
        /// Used when the master host is not MoMo: settled rows, and rows with a
        /// transfer-after-delivery status, go to R2P; the rest are refunded on the card before
        /// settlement.
        /// </summary>
        private void RefundCardTransactions(T requestParameter, R responseParameter)
        {
            foreach (var item in requestParameter.RefundMerchants)
            {
                var subMerchant = merchantList.FirstOrDefault(x => x.MerchantId == item.MerchantId);
                var terminalSubMerchant = TerminalDBHelper.GetTerminalByTerminalId(item.TerminalId);
                var momoPaySettlementAfterDeliveryTxn = momoPaySettelmentAfterDeliveryTxns.FirstOrDefault(x =>
                         x.MerchantRefId == subMerchant.MerchantRefId &&
                         x.MasterTransactionId == requestParameter.TransactionId &&
                         x.IsRefund == false &&
                         x.DeliveryOriginalId != null);
                // A null child TransactionId is looked up as 0.
                var transferAfterDeliveryStatus = MomoPayTransferAfterDeliveryStatusDbHelper.GetByTxnId(momoPaySettlementAfterDeliveryTxn.TransactionId.GetValueOrDefault());
                if (momoPaySettlementAfterDeliveryTxn.IsSettled || transferAfterDeliveryStatus!= null)
                {
                    R2pFromSubMerchant(momoPaySettlementAfterDeliveryTxn, item, responseParameter);
                }
                else
                {
                    //call refund
                    CallRefundForCardTransactionBeforeSettled(item, momoPaySettlementAfterDeliveryTxn, responseParameter);
                }
                // A failed item stops the refund, so no later item shows it as a success.
                if (!responseParameter.Success) break;
            }
        }

        /// <summary>
        /// Builds a card refund in minor units from the master currency's decimalFraction, with
        /// null fees sent as 0, using the requesting merchant and terminal and the row's child and
        /// master transaction ids.
        /// </summary>
        private void CallRefundForCardTransactionBeforeSettled(RefundMerchant item, MomoPaySettelmentAfterDelivery momoPaySettlmentAfterDeliveryTxn, MomoPayRefundTransferRes responseParameter)
        {
            CubeRefundReq cubeRefundReq = new CubeRefundReq
            {
                TransactionAmount = long.Parse(AmountConverter.ConvertToPiaster(item.Amount, (int)decimalFraction).ToString()),
                TransactionDeliveryAmount = long.Parse(AmountConverter.ConvertToPiaster(item.DeliveryAmount ?? 0, (int)decimalFraction).ToString()),
                MerchantId = long.Parse(requestMerchant.MerchantId.ToString()),
                TerminalId = long.Parse(requestTerminal.TerminalId.ToString()),
                TransactionId = momoPaySettlmentAfterDeliveryTxn.TransactionId.GetValueOrDefault(),
                MasterTransactionId = momoPaySettlmentAfterDeliveryTxn.MasterTransactionId,
                TransactionLogisticFees = long.Parse(AmountConverter.ConvertToPiaster(item.LogisticFees ?? 0, (int)decimalFraction).ToString()),
            };

            var cubeRefundTransaction = new CubeRefundTransaction();
            var cubeRefundRes = cubeRefundTransaction.ExecuteOperation(cubeRefundReq);
            // All three conditions must hold; otherwise Success is false, which stops the loop in
            // RefundCardTransactions.
            if (cubeRefundRes != null && cubeRefundRes.Success && cubeRefundRes.ActionCode == MiGSConstants.SuccessActionCode)
            {
                responseParameter.Success = true;
                responseParameter.Message = "Transaction Refunded Successfully";
                responseParameter.TransactionId = cubeRefundRes.TransactionId;
            }
            else
            {
                responseParameter.Message = "Error While Refund Transaction";
                responseParameter.Success = false;
            }
        }
    }
}
