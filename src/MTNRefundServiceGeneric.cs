/*
 * Validates and carries out a customer refund of a paid multi-merchant transaction, split into one
 * entry per sub-merchant. BeforeExecute loads the master transaction, its host and the
 * sub-merchant settlement rows. It checks each requested entry against that sub-merchant's
 * original share and its earlier refunds, and collects the validated sub-merchants. Execute then
 * walks the same entries using those fields and refunds each one. The MoMo path uses a transfer or
 * the refund API, chosen by bank configuration, and other hosts use a card refund. A refunded
 * share whose settlement row is marked settled is followed by a merchant/OVA settlement, so
 * BeforeExecute has to run first on the same instance.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message;
using Common.Message.CubeMessages.PayLink;
using Common.Message.IntegrationMessages;
using Common.Message.IntegrationMessages.MOMOPay;
using Common.Message.MoMoPayManagement;
using Common.Message.MTNRefund;
using Framework.Core;
using Framework.Manager;
using Newtonsoft.Json;
using SOLRANEX.DBHelper;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>
    /// Holds per-request state in instance fields that BeforeExecute fills and the other methods
    /// read, so one instance serves one request; merchantList is only ever appended to here.
    /// </summary>
    public class MTNRefundService<T, R> : PayLinkOperationBase<T, R> where T : MTNRefundReq, new()
                                                              where R : MTNRefundRes, new()
    {

        /// <summary>
        /// Chosen in BeforeExecute by the master transaction's HostRefId. Its MessageFormat picks
        /// the MoMo or card path in Execute, and it sends the transfer message.
        /// </summary>
        private HostsCommunicator host = null;
        /// <summary>
        /// Settlement rows of every sub-merchant under the master transaction. Execute and
        /// SettlementBetweenMerchantAndOVA pick the original row for a merchant with the same
        /// filter BeforeExecute validated.
        /// </summary>
        private List<MomoPaySettelmentAfterDelivery> subMerchantRequests = null;
        /// <summary>
        /// Loaded from the request's TransactionId in BeforeExecute. CallRefundAPI loads its own
        /// copy into a local of the same name rather than reading this field.
        /// </summary>
        private Common.DbPropertyLayer.Transaction masterTransaction = null;
        /// <summary>
        /// Decimal places of the master transaction's currency, used for piaster conversion in
        /// validation, card refunds and settlement. The transfer and refund API paths use the
        /// cached currency's DecimalPlace instead.
        /// </summary>
        private int decimalFraction = 0;
        /// <summary>
        /// One entry per validated request item in request order, so a merchant listed twice
        /// appears twice; lookups use FirstOrDefault and get the first.
        /// </summary>
        private List<Merchant> merchantList = new List<Merchant>();
        /// <summary>
        /// Id handed to every LogManager.LogException call in this class.
        /// </summary>
        private long currCommunicationLogId = 0L;

        /// <summary>
        /// Performs every check before any money moves and throws SOLRANEXBusinessException with a
        /// MwServerConstants code on the first failure. Its side effects are the fields that
        /// Execute depends on.
        /// </summary>
        protected override void BeforeExecute(T requestParameter, R responseParameter)
        {
            // Divisor for the fractional checks on delivery and commission amounts; with 1, x % 1
            // > 0 only when x has a fraction, e.g. 10.5 % 1 = 0.5, while 10 % 1 = 0 passes.
            decimal noOfdecimals = 1;
            // Serialized before any check, so the incoming request is recorded even when
            // validation fails.
            InternalRequest = JsonConvert.SerializeObject(requestParameter);
            try
            {
                #region Validate Input Data
                if (requestParameter == null) throw new SOLRANEXBusinessException(MwServerConstants.InvalidRequest);
                // bankId, returned here, is read again by Refund_MomoTransaction for its
                // configuration lookups.
                ValidateTerminalWithMerchant(requestParameter, out bankId);
                // CanRefund != true rejects both false and an unset value. The MomoPayAccountId
                // check matters because its Value is read unguarded further down.
                if (requestMerchant == null) throw new SOLRANEXBusinessException(MwServerConstants.InvalidMerchant);
                else if (requestMerchant.CanRefund != true) throw new SOLRANEXBusinessException(MwServerConstants.MerchantDoesnotAllowRefund);
                else if (!requestMerchant.IsMoMoPay || !requestMerchant.MomoPayAccountId.HasValue) throw new SOLRANEXBusinessException(MwServerConstants.InvalidMomoPayAccountData);

                // The master transaction must exist and carry ResponseCode ValidRequest; a null
                // response code is rejected as well.
                masterTransaction = TransactionDBHelper.GetTransaction(requestParameter.TransactionId);
                if (masterTransaction == null) throw new SOLRANEXBusinessException(MwServerConstants.TransactionNotFound);
                else if (masterTransaction.ResponseCode == null || masterTransaction.ResponseCode != (int)MwServerResponseCode.ValidRequest) throw new SOLRANEXBusinessException(MwServerConstants.TransactionIsNotValidToRefund);

                decimalFraction = CurrencyManagement.GetDecimalFraction(masterTransaction.CurrencyId);
                // Searches the in-memory host list; no host means nothing can be sent, so the
                // request stops here.
                host = MWServer.Instance.HostsFactory.HostsList.FirstOrDefault(x => x.HostRefId == masterTransaction.HostRefId);
                if (host == null) throw new SOLRANEXBusinessException(MwServerConstants.HostNotExist);

                #region Validate Amounts
                // An empty or missing entry list is rejected as an invalid request before any
                // amount work.
                if (requestParameter.RefundMerchants == null || !requestParameter.RefundMerchants.Any()) throw new SOLRANEXBusinessException(MwServerConstants.InvalidRequest);

                // Sums Amount plus DiscountAmount (missing discount as 0) over all entries;
                // delivery, logistic fees and commission are not part of this total. Example:
                // entries 40 and 50 with discount -5 give 85, against an original 100, which
                // passes.
                decimal? totalMerchantsAmounts = requestParameter.RefundMerchants.Sum(x => x.Amount + x.DiscountAmount.GetValueOrDefault());
                // The master amount is stored in piasters and is converted back to the same scale
                // as the request amounts before comparing.
                decimal originalTransactionAmount = AmountConverter.ConvertFromPiaster(masterTransaction.Amount, decimalFraction);
                if (totalMerchantsAmounts > originalTransactionAmount) throw new SOLRANEXBusinessException(MwServerConstants.InvalidAmount);
                #endregion

                subMerchantRequests = MomoPaySettelmentAfterDeliveryDbHelper.GetAllMasterTransactionSubMerchantsData(requestParameter.TransactionId);

                // With no settlement rows there is no sub-merchant share to refund against.
                if (!subMerchantRequests.Any()) throw new SOLRANEXBusinessException(MwServerConstants.InvalidTransaction);


                // Per-bank flag; TryParse leaves false when the value is missing or unparsable, so
                // the whole-number rule is off by default.
                bool.TryParse(SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.NotAllowedForPts, requestMerchant.BankId), out bool notAllowedForPTS);
                if (notAllowedForPTS)
                {
                    // With the flag on, the top-level request Amount must be a whole number.
                    if (requestParameter.Amount % 1 > 0) throw new SOLRANEXBusinessException(MwServerConstants.NotAlowedForFractionalAmount);
                }

                MomoPayAccount masterMerchantMomoPayAccount = MomoPayAccountDbHelper.GetMomoPayAccount(requestMerchant.MomoPayAccountId.Value);
                // Each pass validates one entry, but the amount checks sum every entry of the same
                // merchant, so duplicates are checked against the combined total.
                foreach (var item in requestParameter.RefundMerchants)
                {
                    #region Validate Orignial Transaction

                    // Every entry of this sub-merchant in the request counts against what is left of its share.
                    var merchantItems = requestParameter.RefundMerchants.Where(x => x.MerchantId == item.MerchantId);
                    // Only an exact zero is rejected here; larger values are bounded by the share
                    // checks below.
                    if (item.Amount == 0M) throw new SOLRANEXBusinessException(MwServerConstants.InvalidAmount);

                    if (notAllowedForPTS)
                    {
                        // Logistic fees and discount go through Math.Abs because they may be
                        // negative; null delivery or commission values compare as false and pass.
                        if (item.Amount % 1 > 0 || (item.DeliveryAmount % noOfdecimals) > 0 || Math.Abs(item.LogisticFees.GetValueOrDefault()) % 1 > 0 || (item.CommissionAmount % noOfdecimals) > 0 || Math.Abs(item.DiscountAmount.GetValueOrDefault()) % 1 > 0) throw new SOLRANEXBusinessException(MwServerConstants.NotAlowedForFractionalAmount);
                    }

                    var subMerchant = MerchantDBHelper.GetMerchantByMerchantId(item.MerchantId, false);

                    // Each sub-merchant must also be a MoMo merchant with an account, since its
                    // account id Value is read next.
                    if (subMerchant == null || !subMerchant.IsMoMoPay || !subMerchant.MomoPayAccountId.HasValue) throw new SOLRANEXBusinessException(MwServerConstants.InvalidSubMerchant);

                    var merchantMomoAccount = MomoPayAccountDbHelper.GetMomoPayAccount(subMerchant.MomoPayAccountId.Value);

                    // The target account must be an ordinary merchant account; master, delivery,
                    // logistic-fee and commission accounts cannot receive a refund entry.
                    if (merchantMomoAccount.IsMaster || merchantMomoAccount.IsDelivery || merchantMomoAccount.IsLogisticFees || merchantMomoAccount.IsCommission) throw new SOLRANEXBusinessException(MwServerConstants.InvalidSubMerchant);

                    // The original share row: same merchant, same master transaction, not itself a
                    // refund, and carrying DeliveryOriginalId. Execute and
                    // SettlementBetweenMerchantAndOVA repeat this exact predicate.
                    var subMerchantRequest = subMerchantRequests.FirstOrDefault(x => x.MerchantRefId == subMerchant.MerchantRefId && x.MasterTransactionId == requestParameter.TransactionId
                       && !x.IsRefund && x.DeliveryOriginalId.HasValue);

                    if (subMerchantRequest == null) throw new SOLRANEXBusinessException(MwServerConstants.TransactionNotFound);

                    // Any hold for Refund or MerchantTransfer on the share's payout blocks a new
                    // refund. Refund_UsingMomoTransfer sets the Refund hold, so a second refund is
                    // refused while the first is still waiting.
                    var transferStatus = MomoPayTransferAfterDeliveryStatusDbHelper.GetByTxnId(subMerchantRequest.TransactionId);
                    if (transferStatus != null && transferStatus.HoldReason == (short)MomoPayTransferAfterDeliveryHoldReasons.Refund) throw new SOLRANEXBusinessException(MwServerConstants.HoldAganistRefund);
                    if (transferStatus != null && transferStatus.HoldReason == (short)MomoPayTransferAfterDeliveryHoldReasons.MerchantTransfer) throw new SOLRANEXBusinessException(MwServerConstants.HoldAganistTransferTransaction);



                    // Earlier refunds of this share are found by the original row's Id.
                    var previousRefundTransactions = MomoPaySettelmentAfterDeliveryDbHelper.GetSettelmentAfterDeliveryTransactionsByOriginalId(subMerchantRequest.Id);

                    if (previousRefundTransactions?.Any() == true)
                    {
                        var refundedAmount = previousRefundTransactions.Sum(x => x.Amount);

                        // Piaster totals for this merchant. Example: share 5000, refunded so far
                        // 3000, request 25.00 at 2 decimals gives 2500, which is more than the
                        // 2000 left, so InvalidAmount.
                        var refundAmountFromRequest = AmountConverter.ConvertToLongPiaster(merchantItems.Sum(x => x.Amount), decimalFraction);
                        // A share already refunded in full rejects any positive amount, even
                        // before the remainder comparison.
                        if (refundAmountFromRequest > 0 && subMerchantRequest.Amount == refundedAmount) throw new SOLRANEXBusinessException(MwServerConstants.InvalidAmount);
                        if (refundAmountFromRequest > subMerchantRequest.Amount - refundedAmount) throw new SOLRANEXBusinessException(MwServerConstants.InvalidAmount);

                        // The guard looks at this entry only, but the sum covers all of the
                        // merchant's entries. The original share is the first bound and the share
                        // minus earlier refunds is the second.
                        if (item.DeliveryAmount.HasValue && item.DeliveryAmount > 0)
                        {
                            var previousRefundedDelivery = previousRefundTransactions.Sum(x => x.DeliveryAmount);
                            var deliveryAmount = AmountConverter.ConvertToLongPiaster(merchantItems.Sum(x => x.DeliveryAmount), decimalFraction);
                            if (deliveryAmount > subMerchantRequest.DeliveryAmount) throw new SOLRANEXBusinessException(MwServerConstants.InvalidDeliveryAmount);
                            if (deliveryAmount > subMerchantRequest.DeliveryAmount - previousRefundedDelivery) throw new SOLRANEXBusinessException(MwServerConstants.InvalidDeliveryAmount);
                        }

                        // Same two-step bound as delivery: first the original commission, then
                        // what remains after earlier commission refunds.
                        if (item.CommissionAmount.HasValue && item.CommissionAmount > 0)
                        {
                            var previousRefundCommission = previousRefundTransactions.Sum(x => x.CommissionAmount ?? 0);
                            var refundCommissionAmount = AmountConverter.ConvertToLongPiaster(merchantItems.Sum(x => x.CommissionAmount), decimalFraction);
                            if (refundCommissionAmount > subMerchantRequest.CommissionAmount) throw new SOLRANEXBusinessException(MwServerConstants.InvalidCommissionAmount);
                            if (refundCommissionAmount > subMerchantRequest.CommissionAmount - previousRefundCommission) throw new SOLRANEXBusinessException(MwServerConstants.InvalidCommissionAmount);
                        }

                        if (item.DiscountAmount.HasValue && item.DiscountAmount != 0)
                        {
                            long previousRefundDiscount = previousRefundTransactions.Sum(x => x.DiscountAmount ?? 0);
                            long discountAmount = AmountConverter.ConvertToLongPiaster(merchantItems.Sum(x => x.DiscountAmount), decimalFraction);
                            long? masterTxnDiscountAmount = subMerchantRequest.DiscountAmount;
                            // Discounts can be negative. When the original is negative all three
                            // values are negated, so the comparisons work on magnitudes. Example:
                            // original -300, earlier -100, request -250 become 300, 100 and 250,
                            // and 250 > 300 - 100 throws InvalidDiscounts.
                            if (masterTxnDiscountAmount < 0)
                            {
                                previousRefundDiscount = -1 * previousRefundDiscount;
                                discountAmount = -1 * discountAmount;
                                masterTxnDiscountAmount = -1 * masterTxnDiscountAmount;
                            }

                            if (discountAmount > masterTxnDiscountAmount) throw new SOLRANEXBusinessException(MwServerConstants.InvalidDiscounts);
                            if (discountAmount > masterTxnDiscountAmount - previousRefundDiscount) throw new SOLRANEXBusinessException(MwServerConstants.InvalidDiscounts);
                        }

                        if (item.LogisticFees.HasValue && item.LogisticFees != 0)
                        {
                            long previousRefundedLogisticFees = previousRefundTransactions.Sum(x => x.LogisticFeesAmount ?? 0);

                            long logisticFeesAmount = AmountConverter.ConvertToLongPiaster(merchantItems.Sum(x => x.LogisticFees), decimalFraction);

                            long? masterTxnLogisticFees = subMerchantRequest.LogisticFeesAmount;
                            // Same sign handling as the discount. Example: original -500, earlier
                            // -200, request -400 become 500, 200 and 400, which is over the 300
                            // left.
                            if (masterTxnLogisticFees < 0)
                            {
                                previousRefundedLogisticFees = -1 * previousRefundedLogisticFees;
                                logisticFeesAmount = -1 * logisticFeesAmount;
                                masterTxnLogisticFees = -1 * masterTxnLogisticFees;
                            }

                            if (logisticFeesAmount > masterTxnLogisticFees) throw new SOLRANEXBusinessException(MwServerConstants.InvalidLogisticFees);
                            if (logisticFeesAmount > masterTxnLogisticFees - previousRefundedLogisticFees) throw new SOLRANEXBusinessException(MwServerConstants.InvalidLogisticFees);
                        }
                    }

                    // These checks run whether or not earlier refunds exist. The sign must match
                    // the original: a negative original needs a request no more negative, a
                    // positive one a request no larger, and a zero original rejects any logistic
                    // fee. Example: original -500, request -600 throws.
                    if (item.LogisticFees.HasValue && item.LogisticFees != 0)
                    {
                        long logisticFeesAmount = AmountConverter.ConvertToLongPiaster(merchantItems.Sum(x => x.LogisticFees), decimalFraction);

                        if (subMerchantRequest.LogisticFeesAmount < 0)
                        {
                            if (logisticFeesAmount < subMerchantRequest.LogisticFeesAmount) throw new SOLRANEXBusinessException(MwServerConstants.InvalidLogisticFees);
                        }
                        else if (subMerchantRequest.LogisticFeesAmount > 0)
                        {
                            if (logisticFeesAmount > subMerchantRequest.LogisticFeesAmount) throw new SOLRANEXBusinessException(MwServerConstants.InvalidLogisticFees);
                        }
                        else throw new SOLRANEXBusinessException(MwServerConstants.InvalidLogisticFees);
                    }

                    // Bound against the original share alone, which also covers a share that has
                    // never been refunded.
                    if (AmountConverter.ConvertToLongPiaster(merchantItems.Sum(x => x.Amount), decimalFraction) > subMerchantRequest.Amount) throw new SOLRANEXBusinessException(MwServerConstants.InvalidAmount);

                    if (item.DeliveryAmount.HasValue && item.DeliveryAmount > 0)
                    {
                        var deliveryAmount = AmountConverter.ConvertToLongPiaster(merchantItems.Sum(x => x.DeliveryAmount), decimalFraction);
                        if (deliveryAmount > subMerchantRequest.DeliveryAmount) throw new SOLRANEXBusinessException(MwServerConstants.InvalidDeliveryAmount);
                    }

                    if (item.CommissionAmount.HasValue && item.CommissionAmount > 0)
                    {
                        var refundCommissionAmount = AmountConverter.ConvertToLongPiaster(merchantItems.Sum(x => x.CommissionAmount), decimalFraction);
                        if (refundCommissionAmount > subMerchantRequest.CommissionAmount) throw new SOLRANEXBusinessException(MwServerConstants.InvalidCommissionAmount);
                    }

                    // Mirrors the logistic fee sign rule. Example: original discount 200 with a
                    // request of 250 throws, and an original of 0 rejects any non-zero discount.
                    if (item.DiscountAmount.HasValue && item.DiscountAmount != 0)
                    {
                        var discountAmount = AmountConverter.ConvertToLongPiaster(merchantItems.Sum(x => x.DiscountAmount), decimalFraction);

                        if (subMerchantRequest.DiscountAmount < 0)
                        {
                            if (discountAmount < subMerchantRequest.DiscountAmount) throw new SOLRANEXBusinessException(MwServerConstants.InvalidDiscounts);
                        }
                        else if (subMerchantRequest.DiscountAmount > 0)
                        {
                            if (discountAmount > subMerchantRequest.DiscountAmount) throw new SOLRANEXBusinessException(MwServerConstants.InvalidDiscounts);
                        }
                        else throw new SOLRANEXBusinessException(MwServerConstants.InvalidDiscounts);
                    }

                    #endregion

                    // Recorded only after every check for this entry passed; Execute looks
                    // sub-merchants up here by MerchantId.
                    merchantList.Add(subMerchant);
                }

                #endregion

            }
            catch (Exception ex)
            {
                // Logs and rethrows, so the caller still receives the business error raised above.
                LogManager.LogException(ex, currCommunicationLogId);
                throw ex;
            }
        }

        /// <summary>
        /// For each entry it refunds through the host-specific path and, if the share row is
        /// settled, settles with the OVA. responseParameter is shared, so after the loop it holds
        /// what the last processed entry wrote.
        /// </summary>
        protected override void Execute(T requestParameter, R responseParameter)
        {
            try
            {
                foreach (var item in requestParameter.RefundMerchants)
                {
                    // Relies on BeforeExecute having added every request merchant; the first
                    // validated match is used.
                    var subMerchant = merchantList.FirstOrDefault(x => x.MerchantId == item.MerchantId);

                    // Same predicate as in BeforeExecute, which already proved a matching row
                    // exists.
                    var momoPaySettelmentAfterDelivery = subMerchantRequests.FirstOrDefault(x => x.MerchantRefId == subMerchant.MerchantRefId && x.MasterTransactionId == requestParameter.TransactionId
                    && !x.IsRefund && x.DeliveryOriginalId.HasValue);

                    // The host's message format, not the merchant, decides between the MoMo and
                    // card refund paths.
                    if (host.MessageFormat == MessageFormat.MomoPay)
                        Refund_MomoTransaction(item, momoPaySettelmentAfterDelivery, responseParameter);
                    else
                        Refund_CardTransaction(item, momoPaySettelmentAfterDelivery, responseParameter);

                    // A refund that failed stops the request: no settlement for it, and no later merchant hides the failure.
                    if (!responseParameter.Success) break;

                    // Settlement follows only a successful refund of a share whose row is marked
                    // settled.
                    if (momoPaySettelmentAfterDelivery.IsSettled) 
                    {
                        SettlementBetweenMerchantAndOVA(item);
                    }
                }

                // Reached after the loop completes or breaks, so base processing sees whatever
                // result the last entry left.
                base.Execute(requestParameter, responseParameter);
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, currCommunicationLogId);
                throw ex;
            }
        }


        /// <summary>
        /// Chooses the MoMo mechanism from two per-bank flags, both false when unset. The transfer
        /// flag always means a transfer. Otherwise, with the refund-first flag on, a share with
        /// earlier refunds goes by transfer. Every other case calls the refund API.
        /// </summary>
        private void Refund_MomoTransaction(RefundMerchant refundMerchant, MomoPaySettelmentAfterDelivery momoPaySettelmentAfterDelivery, MTNRefundRes responseParameter)
        {
            try
            {
                bool.TryParse(SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.EnableTransferInsteadOfRefundAPI, bankId), out bool transferInsteadOfRefund);
                if (transferInsteadOfRefund)
                {
                    Refund_UsingMomoTransfer(refundMerchant, momoPaySettelmentAfterDelivery, responseParameter);
                }
                else
                {
                    bool.TryParse(SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.EnableRefundAPIFirstThenTransfer, bankId), out bool checkRefundApiFirstThenTransfer);
                    if (checkRefundApiFirstThenTransfer)
                    {
                        // Only the first refund of a share uses the refund API under this flag;
                        // any earlier refund row sends this one through the transfer path.
                        var previousRefundTransactions = MomoPaySettelmentAfterDeliveryDbHelper.GetSettelmentAfterDeliveryTransactionsByOriginalId(momoPaySettelmentAfterDelivery.Id);

                        if (previousRefundTransactions?.Any() == true)
                        {
                            Refund_UsingMomoTransfer(refundMerchant, momoPaySettelmentAfterDelivery, responseParameter);
                        }
                        else
                        {
                            CallRefundAPI(momoPaySettelmentAfterDelivery, refundMerchant, responseParameter);
                        }
                    }
                    else
                    {
                        CallRefundAPI(momoPaySettelmentAfterDelivery, refundMerchant, responseParameter);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, currCommunicationLogId);
                // Bare throw keeps the original stack for Execute's handler.
                throw;
            }
        }

        /// <summary>
        /// Sends a merchant-to-customer transfer of the entry's total to the payer's mobile number
        /// and saves a callback record. It holds the share's queued payout and registers a pending
        /// status check. One new GUID ties the external request, callback record, pending request
        /// and returned ReferenceId together.
        /// </summary>
        private void Refund_UsingMomoTransfer(RefundMerchant refundMerchant, MomoPaySettelmentAfterDelivery momoPaySettelmentAfterDelivery, MTNRefundRes responseParameter)
        {
            try
            {
                // The cached currency supplies the ISO description sent to the host and the
                // DecimalPlace used for every piaster conversion in this method.
                var masterTransactionCurrency = CacheManager.Instance.CurrencyList.FirstOrDefault(s => s.Id == masterTransaction.CurrencyId);

                // Mobile Number Transfer
                Guid transferGuid = Guid.NewGuid();
                MOMOPayConfigurations additionalConfigs = new MOMOPayConfigurations()
                {
                    TransactionType = MOMOPayConstants.MOMOPayTransactionType.MerchantToCustomerTransfer,
                    RequestReferenceId = transferGuid.ToString(),
                };

                // Total paid to the customer; commission is excluded. Example: amount 100,
                // delivery 10, logistic fees 5, discount -15 gives 100.
                var refundAmount = refundMerchant.Amount + refundMerchant.DeliveryAmount.GetValueOrDefault() + refundMerchant.LogisticFees.GetValueOrDefault() + refundMerchant.DiscountAmount.GetValueOrDefault();


                // Amounts go as decimal strings in major units. The payee is the mobile number
                // stored on the master transaction, and externalId is the master transaction id.
                TransferReq transferReq = new TransferReq()
                {
                    amount = refundAmount.ToString(),
                    currency = masterTransactionCurrency?.Describtion,
                    externalId = masterTransaction.ID.ToString(),
                    payee = new Payer()
                    {
                        partyId = masterTransaction.Mobile,
                        partyIdType = "MSISDN"
                    },
                    payeeNote = refundAmount.ToString(),
                    payerMessage = $"Transfer for transaction id {momoPaySettelmentAfterDelivery.TransactionId} with total amount {refundAmount} and original trx ID {masterTransaction.ID}  URN {masterTransaction.URN}",
                };
                // Stored so the outgoing transfer body is kept alongside the internal request.
                ExternalRequest = JsonConvert.SerializeObject(transferReq);


                // A response that is not an ExternalResponseBase becomes null here and is treated
                // as a failed transfer below.
                var externalResponse = host.SendMessage(transferReq, additionalConfigs) as ExternalResponseBase;

                // Serialized before the status check, so failed responses are recorded too.
                ExternalResponse = JsonConvert.SerializeObject(externalResponse);

                var externalTransferRes = (MOMOPayExternalRes)externalResponse;

                // Only HTTP Accepted counts as success. Any other status, or no response, fills
                // the response with failure details and then throws, so Execute ends through its
                // catch rather than through the Success check.
                if (externalTransferRes == null || externalTransferRes.ResponseCode != HttpStatusCode.Accepted)
                {
                    responseParameter.Success = false;
                    responseParameter.refundType = MOMOPayConstants.RefundType.Transfer;
                    responseParameter.TransactionId = masterTransaction.ID.ToString();
                    responseParameter.ReferenceId = transferGuid.ToString();
                    responseParameter.Message = $"Error while refund amount to customer with MTN error message {externalTransferRes?.ResponseStr}";
                    throw new SOLRANEXException(MwServerConstants.ErrorInReadingMessageFromServer);
                }

                #region Save Callback Request
                // The callback record's TransactionAmount is the entry amount alone, while the
                // pending request below carries the full transfer total; the component amounts are
                // stored separately in both.
                MomoPayCallBackRequest callBack = new MomoPayCallBackRequest()
                {
                    IdGuid = transferGuid,
                    CallBackType = (short)MomoPayCallBackTypes.TransferCallback,
                    CallBackStatus = (short)MomoPayCallBackStatuses.Initiated,
                    MerchantRefId = momoPaySettelmentAfterDelivery.MerchantRefId,
                    TerminalNodeId = momoPaySettelmentAfterDelivery.TerminalNodeId,
                    MobileNumber = masterTransaction.Mobile,
                    TransactionId = momoPaySettelmentAfterDelivery.TransactionId,
                    HostRefId = host.HostRefId,
                    TransactionAmount = AmountConverter.ConvertToLongPiaster(refundMerchant.Amount, masterTransactionCurrency.DecimalPlace),
                    MasterTransactionId = masterTransaction.ID,
                    MerchantReference = masterTransaction.URN,
                    TransactionLogisticFees = AmountConverter.ConvertToLongPiaster(refundMerchant.LogisticFees, masterTransactionCurrency.DecimalPlace),
                    TransactionDeliveryAmount = AmountConverter.ConvertToLongPiaster(refundMerchant.DeliveryAmount, masterTransactionCurrency.DecimalPlace),
                    TransactionCommissionAmount = AmountConverter.ConvertToLongPiaster(refundMerchant.CommissionAmount, masterTransactionCurrency.DecimalPlace),
                    TransactionDiscountAmount = AmountConverter.ConvertToLongPiaster(refundMerchant.DiscountAmount, masterTransactionCurrency.DecimalPlace)
                };

                MomoPayCallBackRequestDBHelper.SaveMomoPayCallBackRequest(callBack);
                #endregion

                // A transfer of the share queued for payout is held until the refund is through (MoMoPayCallBackManager.Run).
                var queuedTransfer = MomoPayTransferAfterDeliveryStatusDbHelper.GetByTxnId(momoPaySettelmentAfterDelivery.TransactionId);
                // The hold is set only on a queued payout that is unsettled, not yet Transferred
                // and not already held, so an existing hold reason is never overwritten.
                if (queuedTransfer != null && !queuedTransfer.IsSettled && queuedTransfer.Status != MomoPayTransferAfterDeliveryStatusEum.Transferred && !queuedTransfer.HoldReason.HasValue)
                {
                    queuedTransfer.HoldReason = (int)MomoPayTransferAfterDeliveryHoldReasons.Refund;
                    MomoPayTransferAfterDeliveryStatusDbHelper.SaveMomoPayTransfetAfterDeliveryStatus(queuedTransfer);
                }


                // Status is checked after 30 seconds when the host uses manual status checks,
                // otherwise after 5 minutes; the request is keyed by the transfer GUID in the
                // shared PendingRequests collection.
                PendingRequest pendingRequest = new PendingRequest()
                {
                    RunTime = host.ManualCheckStatus ? DateTime.Now.AddSeconds(30) : DateTime.Now.AddMinutes(5),
                    CallBackType = (short)MomoPayCallBackTypes.TransferCallback,
                    CallBackStatus = (short)MomoPayCallBackStatuses.Initiated,
                    MerchantRefId = momoPaySettelmentAfterDelivery.MerchantRefId,
                    TerminalNodeId = momoPaySettelmentAfterDelivery.TerminalNodeId,
                    MobileNumber = masterTransaction.Mobile,
                    TransactionId = momoPaySettelmentAfterDelivery.TransactionId,
                    HostId = host.HostID,
                    TransactionAmount = AmountConverter.ConvertToLongPiaster(refundAmount, masterTransactionCurrency.DecimalPlace),
                    MasterTransactionId = masterTransaction.ID,
                    MerchantReference = masterTransaction.URN,
                    TransactionLogisticFees = AmountConverter.ConvertToLongPiaster(refundMerchant.LogisticFees, masterTransactionCurrency.DecimalPlace),
                    TransactionDeliveryAmount = AmountConverter.ConvertToLongPiaster(refundMerchant.DeliveryAmount, masterTransactionCurrency.DecimalPlace),
                    TransactionCommissionAmount = AmountConverter.ConvertToLongPiaster(refundMerchant.CommissionAmount, masterTransactionCurrency.DecimalPlace),
                    TransactionDiscountAmount = AmountConverter.ConvertToLongPiaster(refundMerchant.DiscountAmount, masterTransactionCurrency.DecimalPlace)
                };

                MoMoPayCallBackManager.PendingRequests.TryAdd(transferGuid, pendingRequest);


                // Success means the transfer was accepted; its final result arrives through the
                // callback and pending-request handling.
                responseParameter.Success = true;
                responseParameter.refundType = MOMOPayConstants.RefundType.Transfer;
                responseParameter.TransactionId = masterTransaction.ID.ToString();
                responseParameter.Message = "Amount transfered from OVA TO Consumer and waiting for status";
                responseParameter.ReferenceId = transferGuid.ToString();

            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, currCommunicationLogId);
                throw ex;
            }
        }


        /// <summary>
        /// Refunds through MomoPayRefundService against the original pay-to-merchant request. It
        /// needs the master transaction, its currency and a not-failed PayToMerchant callback,
        /// whose IdGuid becomes ReferenceForR2P. It copies only Success, ReferenceId and a message
        /// into the response.
        /// </summary>
        private void CallRefundAPI(MomoPaySettelmentAfterDelivery momoPaySettelmentAfterDelivery, RefundMerchant item, MTNRefundRes responseParameter)
        {
            try
            {
                // Loaded by the settlement row's MasterTransactionId into a local; the
                // masterTransaction field is not read in this method.
                Common.DbPropertyLayer.Transaction masterTransaction = TransactionDBHelper.GetTransaction(momoPaySettelmentAfterDelivery.MasterTransactionId);
                if (masterTransaction == null) throw new SOLRANEXBusinessException($"Master transaction not found for id: {momoPaySettelmentAfterDelivery.MasterTransactionId}");

                var masterTransactionCurrency = CacheManager.Instance.CurrencyList.FirstOrDefault(s => s.Id == masterTransaction.CurrencyId);
                if (masterTransactionCurrency == null) throw new SOLRANEXBusinessException($"Currency not found for id: {masterTransaction.CurrencyId}");

                // Any missing prerequisite throws, which Execute's catch logs and rethrows, ending
                // the request.
                var originalPayToMerchantCallback = MomoPayCallBackRequestDBHelper.GetNotFailedMomoPayCallBackByTransactionIdAndCallBackType(momoPaySettelmentAfterDelivery.MasterTransactionId, (int)MomoPayCallBackTypes.PayToMerchant);
                if (originalPayToMerchantCallback == null) throw new SOLRANEXBusinessException($"Callback request not found for transaction id: {momoPaySettelmentAfterDelivery.TransactionId} and type: R2P");


                MomoPayRefundService refundTransactionByReferenceService = new MomoPayRefundService();
                // All components are converted with the cached currency's DecimalPlace; the
                // transaction id defaults to 0 when the row has none.
                MomoPayRefundServiceRes refundTransactionByReferenceRes = refundTransactionByReferenceService.ExecuteOperation(new MomoPayRefundServiceReq
                {
                    MasterTransactionId = momoPaySettelmentAfterDelivery.MasterTransactionId,
                    TransactionId = momoPaySettelmentAfterDelivery.TransactionId.GetValueOrDefault(),
                    MerchantRefId = momoPaySettelmentAfterDelivery.MerchantRefId,
                    TerminalNodeId = momoPaySettelmentAfterDelivery.TerminalNodeId,
                    TransactionAmount = AmountConverter.ConvertToLongPiaster(item.Amount, masterTransactionCurrency.DecimalPlace),
                    TransactionDeliveryAmount = AmountConverter.ConvertToLongPiaster(item.DeliveryAmount, masterTransactionCurrency.DecimalPlace),
                    TransactionLogisticFees = AmountConverter.ConvertToLongPiaster(item.LogisticFees, masterTransactionCurrency.DecimalPlace),
                    ReferenceForR2P = originalPayToMerchantCallback.IdGuid,
                    TransactionCommissionAmount = AmountConverter.ConvertToLongPiaster(item.CommissionAmount, masterTransactionCurrency.DecimalPlace),
                    TransactionDiscountAmount = AmountConverter.ConvertToLongPiaster(item.DiscountAmount, masterTransactionCurrency.DecimalPlace)
                });
                // A false Success from the refund service makes Execute stop the loop without
                // settling this share.
                responseParameter.Success = refundTransactionByReferenceRes.Success;
                responseParameter.ReferenceId = refundTransactionByReferenceRes.ReferenceId.ToString();
                responseParameter.Message = "Refund request has been sent ad waiting for status";

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends the entry to CubeRefundTransaction with amounts in piasters; missing delivery and
        /// logistic fees go as 0. Success requires a response, Success true and the success action
        /// code. Any other outcome sets Success false without throwing, so Execute stops at its
        /// break.
        /// </summary>
        private void Refund_CardTransaction(RefundMerchant refundMerchant, MomoPaySettelmentAfterDelivery momoPaySettlmentAfterDeliveryTxn, MTNRefundRes responseParameter)
        {
            try
            {
                var cubeRefundReq = new CubeRefundReq
                {
                    TransactionAmount = AmountConverter.ConvertToLongPiaster(refundMerchant.Amount, decimalFraction),
                    TransactionDeliveryAmount = AmountConverter.ConvertToLongPiaster(refundMerchant.DeliveryAmount ?? 0, decimalFraction),
                    TransactionLogisticFees = AmountConverter.ConvertToLongPiaster(refundMerchant.LogisticFees ?? 0, decimalFraction),
                    MerchantId = refundMerchant.MerchantId,
                    TerminalId = refundMerchant.TerminalId,
                    TransactionId = momoPaySettlmentAfterDeliveryTxn.TransactionId.GetValueOrDefault(),
                    MasterTransactionId = momoPaySettlmentAfterDeliveryTxn.MasterTransactionId,
                    TransactionCommissionAmount = AmountConverter.ConvertToLongPiaster(refundMerchant.CommissionAmount, decimalFraction),
                    TransactionDiscountAmount = AmountConverter.ConvertToLongPiaster(refundMerchant.DiscountAmount, decimalFraction)
                };


                var cubeRefundInstance = new CubeRefundTransaction();
                var cubeRefundRes = cubeRefundInstance.ExecuteOperation(cubeRefundReq);

                if (cubeRefundRes != null && cubeRefundRes.Success == true && cubeRefundRes.ActionCode == MiGSConstants.SuccessActionCode)
                {
                    responseParameter.Message = "Transaction Refunded Successfully";
                    responseParameter.Success = true;
                    responseParameter.refundType = MOMOPayConstants.RefundType.Refund;
                    // The transaction id comes from the card refund response, not from the master
                    // transaction.
                    responseParameter.TransactionId = cubeRefundRes.TransactionId;
                }
                else
                {
                    responseParameter.Message = "Error While Refund Transaction..Try Again Later";
                    responseParameter.Success = false;
                    responseParameter.refundType = MOMOPayConstants.RefundType.Refund;
                }
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, currCommunicationLogId);
                throw ex;
            }
        }

        /// <summary>
        /// Recovers a refunded amount from a merchant whose share was already settled. If the
        /// merchant has any Refund or MerchantTransfer callback still Initiated or Processing, it
        /// saves a hold refund request to act on later. Otherwise it passes the merchant's
        /// unsettled balance and the refund as debt to SettleMerchantWithOVAService.
        /// </summary>
        private void SettlementBetweenMerchantAndOVA(RefundMerchant item)
        {
            try
            {
                var merchantObj = merchantList.FirstOrDefault(x => x.MerchantId == item.MerchantId);
                // The terminal comes from the entry's TerminalId; its NodeId goes into both the
                // hold and the settlement request.
                var terminalObj = TerminalDBHelper.GetTerminalByTerminalId(item.TerminalId);
                var momoPaySettelmentAfterDeliveryObj = subMerchantRequests.FirstOrDefault(x => x.MerchantRefId == merchantObj.MerchantRefId && x.MasterTransactionId == masterTransaction.ID
                    && !x.IsRefund && x.DeliveryOriginalId.HasValue);

                // Check for refund or merchant transfer callback
                MomoPayCallBackRequest merchantCallback = MomoPayCallBackRequestDBHelper.GetCallBackRequestByMerchantRefId(merchantObj.MerchantRefId)
                            .Where(x => x.CallBackType == (int)MomoPayCallBackTypes.Refund || x.CallBackType == (int)MomoPayCallBackTypes.MerchantTransfer)
                            .Where(x => x.CallBackStatus == (int)MomoPayCallBackStatuses.Initiated || x.CallBackStatus == (int)MomoPayCallBackStatuses.Processing).FirstOrDefault();

                // The callback search is by merchant only, so a refund or transfer in flight on
                // any of the merchant's transactions defers this settlement into a hold with
                // status Initiated.
                if (merchantCallback != null)
                {
                    var refundHoldData = new MomoPayHoldRefundRequest()
                    {
                        MasterTransactionId = masterTransaction.ID,
                        MerchantRefID = merchantObj.MerchantRefId,
                        RefundTransactionAmount = AmountConverter.ConvertToLongPiaster(item.Amount, decimalFraction),
                        TerminalNodeId = terminalObj.NodeId,
                        TransactionID = momoPaySettelmentAfterDeliveryObj.TransactionId.GetValueOrDefault(),
                        Status = RefundRequestStatus.Initiated
                    };

                    MomoPayHoldRefundRequestDbHelper.SaveMomoPayHoldRefundRequest(refundHoldData);
                }
                else
                {
                    #region Prepare data for refund settlement
                    // Balance is 0 when the merchant has no unsettled transfers.
                    long merchantBalance = 0;
                    var transferStatusList = MomoPayTransferAfterDeliveryStatusDbHelper.GetMerchantInitialNotSettleTransactions(merchantObj.MerchantRefId);
                    if (transferStatusList?.Any() == true)
                    {
                        // Per row: net amount minus refunded amount minus refunded commission.
                        // Example: rows 5000/1000/0 and 3000/0/200 give 4000 + 2800 = 6800.
                        merchantBalance = transferStatusList.Sum(x => x.NetAmount - x.RefundAmount - x.RefundedCommissionAmount.GetValueOrDefault());
                    }

                    // The debt is the entry amount only; delivery, logistic fees, commission and
                    // discount are not included.
                    var refundAmount = AmountConverter.ConvertToLongPiaster(item.Amount, decimalFraction);

                    var settleMerchantWithOVAReq = new SettleMerchantWithOVAReq()
                    {
                        MerchantBalance = merchantBalance,
                        MerchantDebt = refundAmount,
                        MerchantRefId = merchantObj.MerchantRefId,
                        MerchantTransferNonSettleRequests = transferStatusList,
                        TerminalNodeId = terminalObj.NodeId,
                        MasterTransactionId = masterTransaction.ID,
                        TransactionId = momoPaySettelmentAfterDeliveryObj.TransactionId.GetValueOrDefault(),
                        BankId = merchantObj.BankId.GetValueOrDefault()
                    };
                    SettleMerchantWithOVAService settleMerchantOVAInstance = new SettleMerchantWithOVAService();
                    // The result is not read here; a settlement failure reaches Execute only as an
                    // exception.
                    SettleMerchantWithOVARes settleMerchantOVARes = settleMerchantOVAInstance.ExecuteOperation(settleMerchantWithOVAReq);
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Logs and rethrows; Execute's handler logs the same exception again before
                // passing it on.
                LogManager.LogException(ex, currCommunicationLogId);
                throw ex;
            }
        }
    }
}
