/*
 * Refunds an earlier approved transaction and reports the result to the caller. It checks the
 * request fields and finds the original transaction, either by network reference or by system id.
 * It then confirms that the calling merchant owns that transaction, and it caps the refund amount.
 * ExecuteInternal chooses a route from the channel of the original transaction type. QR and P2P
 * refunds go either to the UPG host through CallUPGPWMSRefund or to local PWMS or P2M operations,
 * and Coupon and CashIn refunds go to an NBD, LYWD or generic ISO card refund. Instance fields
 * carry state between steps: decimalFraction for amount conversions, plus currentMerchant,
 * cardToken and isShadowUpdated. The shadow-balance helpers reserve merchant balance before the
 * external calls and release it when a call fails.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages;
using Common.Message.CubeMessages.PayLink;
using Common.Message.EBCMessages;
using Common.Message.Framework.core;
using Common.Message.IntegrationMessages;
using Common.Message.IntegrationMessages.PWMS;
using Common.Message.IntegrationMessages.Tokenization;
using Common.Message.IntegrationMessages.UPG;
using Common.Message.LookupMessages;
using Common.Message.mVisaMessages;
using Common.Message.NPGMessages;
using Common.Message.NPSMessages;
using Framework.Core;
using Framework.Definitions;
using Framework.Definitions.Transform;
using Framework.Manager;
using Newtonsoft.Json;
using SOLRANEX.Adapters;
using SOLRANEX.DBHelper;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.mVisaManagement;
using SOLRANEX.Security;
using SOLRANEX.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using Transaction = Common.DbPropertyLayer.Transaction;


namespace SOLRANEX.PayLinkManagement
{
    public class RefundTransactionService<T, R> : PayLinkOperationBase<T, R> where T : ConfirmRefundTransferPayLinkReq, new()
                    where R : ConfirmRefundTransferPayLinkRes, new()
    {
        #region protected members

        protected override bool CheckSystemMode
        {
            get { return true; }
        }

        /// <summary>
        /// True only when the global EnvironmentName resource equals the PRD name exactly, using a
        /// case-sensitive comparison. In any other environment, QR and P2P refunds skip the UPG
        /// route even for UPG merchants and use the local services instead.
        /// </summary>
        public override bool AllowCallUPG
        {
            get { return string.Equals(Common.Constants.Resources.SOLRANEX_App_GlobalResources.EnvironmentName, EnvironmentName.PRD.ToString()); }
        }

        /// <summary>
        /// Fixed to true. SaveUserNotification reads it to put the recipient's name (ToName), not
        /// the merchant's name, into the notification text.
        /// </summary>
        protected override bool IsRefund
        {
            get { return true; }
        }

        /// <summary>
        /// to override the parameter log in webserver json file
        /// </summary>
        /// <param name="requestParameter"></param>
        /// <returns></returns>
        protected override string GetRequestForLog(T requestParameter)
        {
            // The request object itself is masked, serialized and then restored. The same instance
            // continues into processing with its real PAN and CVV2, while only the log text
            // carries the masked values.
            string pan = string.Empty;
            string oldPan = requestParameter.PAN;
            string cvv = requestParameter.CVV2;
            if (!string.IsNullOrEmpty(requestParameter.PAN))
            {
                pan = requestParameter.PAN.MaskCard();
                requestParameter.PAN = pan;
            }
            if (!string.IsNullOrWhiteSpace(requestParameter.CVV2))
            {
                // Each CVV2 character becomes an 'X', so "123" is logged as "XXX". The length
                // stays visible but the digits do not.
                requestParameter.CVV2 = new string('X', requestParameter.CVV2.Length);
            }
            string value = JsonConvert.SerializeObject(requestParameter);

            //set old card
            requestParameter.PAN = oldPan;
            // Restoring the card data must follow serialization; otherwise the refund would be
            // sent with the masked card number and CVV.
            requestParameter.CVV2 = cvv;
            return value;
        }

        /// <summary>
        /// These are format checks only, run before any database work. Empty or whitespace strings
        /// pass every check. An AmountTrxn of zero also passes, and ExecuteInternal then uses the
        /// decimal Amount field instead.
        /// </summary>
        protected override void ValidateRequestParam(T requestParameter)
        {
            if (!string.IsNullOrWhiteSpace(requestParameter.NetworkReference))
            {
                // A given NetworkReference must be 10 to 36 characters long inclusive. For
                // example, a 9-character reference throws and a 36-character one passes.
                if (requestParameter.NetworkReference.Length < 10 || requestParameter.NetworkReference.Length > 36)
                    throw new SOLRANEXSystemException(("Invalid NetworkReference."));
            }

            if (!string.IsNullOrWhiteSpace(requestParameter.MerchantReference) && requestParameter.MerchantReference.Length > 300)
            {
                throw new SOLRANEXSystemException(("Invalid MerchantReference."));
            }
            if (!string.IsNullOrWhiteSpace(requestParameter.RefundReason) && requestParameter.RefundReason.Length > 250)
            {
                throw new SOLRANEXSystemException(("Invalid RefundReason."));
            }
            // AmountTrxn is in minor units, and its upper bound is the largest 15-digit number. A
            // negative value throws.
            if (requestParameter.AmountTrxn < 0 || requestParameter.AmountTrxn > 999999999999999)
            {
                throw new SOLRANEXSystemException(("Invalid AmountTrxn."));
            }
        }

        /// <summary>
        /// The steps run in a set order. It checks the caller, resolves the original transaction,
        /// checks ownership and amount, loads the transaction's merchant, runs the refund
        /// eligibility and activity checks, and only then picks a route. decimalFraction is set
        /// midway and must exist before any conversion or helper that reads it.
        /// </summary>
        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            #region validate, get merchant

            // A null CanRefund counts as false here. The rejection applies only to basic-auth
            // users whose user record has no MerchantRefId; other callers pass this check, and the
            // merchant that owns the transaction is checked again later.
            if ((!requestMerchant.CanRefund.GetValueOrDefault()) && RequestAuthType == Common.Constants.AuthType.BasicAuth && RequestUser != null && RequestUser.MerchantRefId == null)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.InvalidRequest);
            }

            // When both old and new reference fields are sent, the new ones win. A positive
            // SystemReference replaces TxnId, and a non-empty RefNumber replaces NetworkReference.
            if (requestParameter.SystemReference > 0)
            {
                requestParameter.TxnId = requestParameter.SystemReference;
            }
            if (!string.IsNullOrWhiteSpace(requestParameter.RefNumber))
            {
                requestParameter.NetworkReference = requestParameter.RefNumber;
            }
            #region 487103

            Transaction txnData = null;
            // The external receipt number is tried first. If that finds nothing and the reference
            // parses as a positive decimal, the RRN is searched instead, formatted with no
            // decimals. For example, "000123456789" is searched as "123456789". Text that does not
            // parse leaves the out value at 0, so no RRN lookup happens. Without a
            // NetworkReference, TxnId is used.
            if (!string.IsNullOrWhiteSpace(requestParameter.NetworkReference))
            {
                txnData = TransactionDBHelper.GetTransactionByExternalReceiptNumber(requestParameter.NetworkReference);
                if (txnData == null)
                {
                    decimal decimalOutNetworkReference;
                    decimal.TryParse(requestParameter.NetworkReference, out decimalOutNetworkReference);
                    if (decimalOutNetworkReference > 0)
                    {
                        txnData = TransactionDBHelper.GetTransactionByRRN(decimalOutNetworkReference.ToString("0"));
                    }
                }
            }
            else
            {
                txnData = TransactionDBHelper.GetTransaction(requestParameter.TxnId);
            }

            #endregion 487103

            if (txnData == null)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.InvalidRequest);
            }

            // Only an original with a ResponseCode of exactly 0 can be refunded. A null response
            // code is rejected in the same way as any non-zero one.
            if ((txnData.ResponseCode == null) || (txnData.ResponseCode != 0))
            {
                throw new SOLRANEXBusinessException(MwServerConstants.TransactionIsNotValidToRefund);
            }

            // A transaction whose type is CashIn is rejected here, whatever channel its type maps
            // to later.
            if (txnData.TxnTypeId == (int)Common.Constants.TransactionTypes.CashIn)
                throw new SOLRANEXBusinessException(MwServerConstants.TransactionIsNotValidToRefund);

            // The caller owns the transaction in three cases. It may be the transaction's own
            // merchant. If the transaction has an aggregator equal to the caller, a Merchants
            // lookup for the transaction merchant must list the caller's id. With no aggregator,
            // the caller must be the parent of the transaction's merchant. Any other case throws
            // InvalidRequest.
            Merchant merchantForValidateTerminal = null;
            bool validMerchant = false;
            if (txnData.MerchantRefId == requestMerchant.MerchantRefId)
            {
                validMerchant = true;
            }
            if (!validMerchant)
            {
                if (txnData.AggregatorId != null)
                {
                    if (txnData.AggregatorId == requestMerchant.MerchantRefId)
                    {
                        var fetchLookup = new LookupManagement.FetchLookup() { AllowAnonymous = true };
                        var lookupRes = fetchLookup.ExecuteOperation(new FetchLookupReq()
                        {
                            Entity = LookupEntities.Merchants,
                            MerchantRefId = txnData.MerchantRefId
                        });
                        // Lookup values are strings, so the caller's id is formatted with "0" (no
                        // decimals) before the comparison. A null lookup list counts as no match.
                        validMerchant = lookupRes.Lookup != null && lookupRes.Lookup.Any(s => s.Value == requestMerchant.MerchantRefId.ToString("0"));
                    }
                }
                else
                {
                    // The merchant read here is kept in merchantForValidateTerminal so that the
                    // currentMerchant step below can reuse it instead of reading the database
                    // again.
                    merchantForValidateTerminal = MerchantDBHelper.GetMerchant(txnData.MerchantRefId.GetValueOrDefault());
                    if (merchantForValidateTerminal != null)
                    {
                        validMerchant = merchantForValidateTerminal.MerchantParentId == requestMerchant.MerchantRefId;
                    }
                }
                if (!validMerchant)
                {
                    throw new SOLRANEXBusinessException(MwServerConstants.InvalidRequest);
                }
            }
            #endregion
            // The fraction comes from the original transaction's currency and is stored in a
            // field. From here on, conversions between decimal amounts and minor units in this
            // class use it, including the ones in the shadow-balance helpers and in
            // StoreTransaction.
            decimalFraction = CurrencyManagement.GetDecimalFraction(txnData.CurrencyId);
            responseParameter.DecimalFraction = decimalFraction;
            // A positive AmountTrxn replaces Amount. For example, with a fraction of 2, an
            // AmountTrxn of 1050 stands for 10.50. Amount is then rounded up to the currency's
            // fraction in either case.
            if (requestParameter.AmountTrxn > 0)
            {
                requestParameter.Amount = AmountConverter.ConvertFromPiaster(requestParameter.AmountTrxn, decimalFraction);
            }
            requestParameter.Amount = AmountConverter.RoundUp(requestParameter.Amount, decimalFraction);
            #region validate amount

            // The cap is the original amount plus tip plus fee, all in minor units. For example,
            // an amount of 10000 with a tip of 500 and no fee allows a refund of up to 105.00 at
            // two decimals, and 105.01 throws. Earlier refunds are not subtracted here.
            var amountTrxn = txnData.Amount + txnData.TipAmount.GetValueOrDefault() + txnData.FeeAmount.GetValueOrDefault();
            if (amountTrxn < AmountConverter.ConvertToPiaster(requestParameter.Amount, decimalFraction))
                throw new SOLRANEXSystemException(MwServerConstants.InvalidTransactionRefundAmount);

            #endregion

            #region MerchantDetails

            // From here, currentMerchant is the merchant that owns the transaction, not the
            // caller. Its CanRefund is checked next, and the notification and shadow-balance
            // helpers use it. A null CanRefund passes this check, unlike the caller check at the
            // top, which treats null as false.
            if (merchantForValidateTerminal != null)
            {
                currentMerchant = merchantForValidateTerminal;
            }
            else
            {
                currentMerchant = MerchantDBHelper.GetMerchant(txnData.MerchantRefId.GetValueOrDefault());
            }

            if (currentMerchant.CanRefund == false)
                throw new SOLRANEXBusinessException(MwServerConstants.MerchantDoesnotAllowRefund);

            if (txnData.TerminalNodeId != null)
            {
                if (currentMerchant.CanRefund == false)
                    throw new SOLRANEXBusinessException(MwServerConstants.MerchantDoesnotAllowRefund);

            }

            #endregion

            #region Validate if Transaction is Valid to Refund

            // The multi-refund setting is read for the caller's bank and goes only to the local
            // PWMS QR route.
            bool EnableMultiRefund = SysConfigurationManager.EnableMultiRefundTransactionPerBank(requestMerchant.BankId.GetValueOrDefault());

            // The operation's result is not read here, so this step can stop the refund only by
            // throwing. It receives the requested amount in minor units (cast to long) together
            // with the stored TotalAmountRefunded.
            CheckTransactionForRefund checkTransactionForRefund = new CheckTransactionForRefund();

            checkTransactionForRefund.ExecuteOperation(new CheckTransactionForRefundReq() 
            {
                TransactionId = txnData.ID,
                TxnTypeId = txnData.TxnTypeId,
                IsRefunded = txnData.IsRefunded,
                TransactionAmount = txnData.Amount.GetValueOrDefault(),
                Amount = (long)AmountConverter.ConvertToPiaster(requestParameter.Amount, decimalFraction),
                BankId = requestMerchant.BankId,
                Lang = RequestLanguage,
                TotalAmountRefunded = txnData.TotalAmountRefunded,
                Merchant=requestMerchant,
                HostRefId=txnData.HostRefId,
                TxnDate=txnData.Date,
            });

            #endregion

            TransactionChannel CurrentTransactionChannel;
            // The channel comes from the cached transaction type for the original's TxnTypeId. If
            // the text does not parse, Enum.TryParse leaves CurrentTransactionChannel at its
            // default value.
            string channelId = CacheManager.Instance.TransactionTypesList.Where(x => x.TransactionTypeId == txnData.TxnTypeId).Select(x => x.TransactionChannel).FirstOrDefault().ToString();
            Enum.TryParse(channelId, out CurrentTransactionChannel);

            CheckActivityMerchantAndTerminal checkActivityMerchantAndTerminal = new CheckActivityMerchantAndTerminal();
            // The caller's merchant and terminal must be active for the original's channel. If
            // not, the refund fails with the InvalidPayoutProvider message.
            CheckActivityMerchantAndTerminalRes activityMerchantAndTerminalRes = checkActivityMerchantAndTerminal.ExecuteOperation(
                new CheckActivityMerchantAndTerminalReq
                {
                    CurrentMerchant = requestMerchant,
                    CurrentTerminal = requestTerminal,
                    CheckForChannel = CurrentTransactionChannel
                });

            if (!activityMerchantAndTerminalRes.IsValid)
            {
                throw new SOLRANEXBusinessException(GetErrorMessage(ErrorMessagesEnum.InvalidPayoutProvider));
            }

            #region Fill refund transaction operation details

            // The details are filled once and passed to each route, so the refund reason, source
            // and creator stay the same whichever route is taken.
            var transactionDetails = new RefundTransactionDetails();
            FillRefundTransactionDetails(requestParameter, transactionDetails);

            #endregion

            #region do refund
            // Routes are chosen by comparing enum names as strings. QR and P2P each split on
            // AllowCallUPG and IsUPG, and Coupon and CashIn take the card route. Any other channel
            // matches no branch, so the method ends without a refund and with the response as it
            // was.
            if (CurrentTransactionChannel.ToString() == TransactionChannel.QR.ToString())
            {
                if (AllowCallUPG && requestMerchant.IsUPG)
                {
                    #region  validate processor

                    // Terminals of type 104 must have AllowRefund set. Each QR and P2P branch
                    // repeats this check before its own call.
                    if (requestTerminal.TerminalTypeId == 104 && !requestTerminal.AllowRefund)
                        throw new SOLRANEXSystemException(GetErrorMessage(ErrorMessagesEnum.ProcessorNotAvilable));

                    #endregion
                    #region 440377

                    if (txnData.ExtraInformation != null)
                    {
                        // ExtraInformation holds the id sent to UPG as SystemReference. int.Parse
                        // throws a FormatException if the text is not an integer.
                        requestParameter.SystemReference = int.Parse(txnData.ExtraInformation);
                    }

                    #endregion

                    CallUPGPWMSRefund(requestParameter, responseParameter, txnData, transactionDetails);
                }
                else
                {
                    #region  validate processor

                    if (requestTerminal.TerminalTypeId == 104 && !requestTerminal.AllowRefund)
                        throw new SOLRANEXSystemException(GetErrorMessage(ErrorMessagesEnum.ProcessorNotAvilable));

                    #endregion

                    CheckDigitalQrTerminal = true;
                    CheckDigitalQRTerminal();
                    // This route leaves the refund call, including any shadow-balance work, to
                    // PWMSRefundBase. Afterward, the reservation flag the operation leaves on the
                    // request is copied back into isShadowUpdated.
                    var operation = new PWMSRefundBase();    // Tahweel
                    var request = new PWMSRefundReq()
                    {
                        MerchantChannel = merchantChannel,
                        Amount = requestParameter.Amount,
                        RefundReason = requestParameter.RefundReason,
                        Txn = txnData,
                        IsEnableMultiRefund = EnableMultiRefund,
                        RefundTransactionDetails = transactionDetails,
                        CurrentMerchant = currentMerchant,
                        IsShadowUpdated = isShadowUpdated,
                    };
                    var response = new PWMSRefundRes();
                    operation.ExecuteOperation(request, response);
                    isShadowUpdated = request.IsShadowUpdated;
                    responseParameter.Success = response.Success == SuccessEnum.Success;
                    responseParameter.Message = response.Message;
                    // On failure, the caller gets only Success and Message. On success, both
                    // RefNumber and NetworkReference take the external id, and SystemReference is
                    // the original transaction's id.
                    if (!responseParameter.Success) return;
                    responseParameter.TxnDate = response.TxnDate;
                    responseParameter.RefNumber = response.ExternalTxnId;
                    responseParameter.ReceiverAccountNumber = response.ReceiverAccountNumber;
                    responseParameter.ReceiverName = response.ReceiverName;
                    responseParameter.ReceiverScheme = response.ReceiverScheme;
                    responseParameter.Success = response.Success == SuccessEnum.Success;
                    responseParameter.Message = response.Message;
                    responseParameter.SystemReference = txnData.ID;
                    responseParameter.NetworkReference = response.ExternalTxnId;
                    responseParameter.MerchantReference = requestParameter.MerchantReference;
                }

            }
            else if (CurrentTransactionChannel.ToString() == TransactionChannel.P2P.ToString())
            {
                if (AllowCallUPG && requestMerchant.IsUPG)
                {
                    #region  validate processor

                    if (requestTerminal.TerminalTypeId == 104 && !requestTerminal.AllowRefund)
                        throw new SOLRANEXSystemException(GetErrorMessage(ErrorMessagesEnum.ProcessorNotAvilable));

                    #endregion
                    #region 440377

                    if (txnData.ExtraInformation != null)
                    {
                        requestParameter.SystemReference = int.Parse(txnData.ExtraInformation);
                    }

                    #endregion
                    CallUPGPWMSRefund(requestParameter, responseParameter, txnData, transactionDetails);
                }
                else
                {
                    #region  validate processor

                    if (requestTerminal.TerminalTypeId == 104 && !requestTerminal.AllowRefund)
                        throw new SOLRANEXSystemException(GetErrorMessage(ErrorMessagesEnum.ProcessorNotAvilable));

                    #endregion
                    CheckDigitalQrTerminal = true;
                    CheckDigitalQRTerminal();
                    // On the local P2P route, the amount is the rounded decimal Amount, and the
                    // original transaction travels with the request.
                    var req = new P2MRefundmVisaReq()
                    {
                        Amount = requestParameter.Amount,
                        Transaction = txnData,
                        RefundTransactionDetails = transactionDetails,
                    };
                    var op = new P2MRefundService() { AllowAnonymous = true };
                    var res = op.ExecuteOperation(req);
                    // Success sets the cached success text. Failure throws the first reported
                    // error, which is null when the list is empty. Any other status throws
                    // RequestError.
                    if (res.Success == SuccessEnum.Success)
                    {
                        responseParameter.RefNumber = res.ExternalTxnId;
                        responseParameter.Success = true;
                        responseParameter.Message = CacheManager.Instance.GetTransactionResponseDescription(
                            (int)ActionCodes.Success);
                    }
                    else if (res.Success == SuccessEnum.Failure)
                    {
                        throw new SOLRANEXBusinessException(res.Errors.FirstOrDefault());
                    }
                    else
                    {
                        throw new SOLRANEXSystemException(MwServerConstants.RequestError);
                    }
                }
            }
            else if (CurrentTransactionChannel.ToString() == TransactionChannel.Coupon.ToString() || CurrentTransactionChannel.ToString() == TransactionChannel.CashIn.ToString())
            {

                #region Debit and Credit Cards

                // The domestic-route check runs only when the host was found, the bank
                // configuration exists, its DomesticRoute is on and the merchant channel is
                // domestic. In PRD with the IsLibya resource set to "true" (in any letter case),
                // the host format must be LYWD_ISO; otherwise it must be NBD_ISO.
                var bankConfiguration = CacheManager.Instance.GetBankConfiguration(requestMerchant.BankId.GetValueOrDefault());
                var host = HostsDBHelper.GetHost(txnData.HostRefId.GetValueOrDefault());
                if (host != null && bankConfiguration != null && bankConfiguration.DomesticRoute)
                {
                    if (merchantChannel.IsDomesticRoute)
                    {
                        if (string.Equals(Common.Constants.Resources.SOLRANEX_App_GlobalResources.EnvironmentName, EnvironmentName.PRD.ToString()) &&
                            Common.Constants.Resources.SOLRANEX_App_GlobalResources.IsLibya.ToLower() == "true")
                        {
                            if (host.CommunicationMessageFormatName != MessageFormat.LYWD_ISO.ToString())
                                throw new SOLRANEXBusinessException((MwServerConstants.InvalidDomesticRoute));
                        }
                        else
                        {
                            if (host.CommunicationMessageFormatName != MessageFormat.NBD_ISO.ToString())
                                throw new SOLRANEXBusinessException((MwServerConstants.InvalidDomesticRoute));
                        }
                    }
                }

                CheckDigitalQrTerminal = false;
                // The outer catch turns every failure in the token block into one RequestError,
                // including the RequestError thrown inside it and any failure of the token service
                // call.
                try
                {
                    var paymentTokenRequest = new GetPaymentTokenReq();
                    // This timestamp has to be exactly the same value in the hash input and in the
                    // token request, so it is computed once.
                    string DateTimeLocalTrxn = DateTime.Now.ToString("yyMMddHHmmss");

                    #region  TokenRequest_SecureHash
                    // The hash covers the message type id and the timestamp. ComposeData sorts
                    // these by key and joins them before they are hashed with
                    // TokenizationSecretKey.
                    Dictionary<string, string> mpiFields = new Dictionary<string, string>
                    {
                       { MwServerConstants.MessageTypeID,  MiGSConstants.MTID},
                        { MwServerConstants.DateTimeLocalTrxn,DateTimeLocalTrxn},
                    };

                    #endregion

                    #region 489801

                    var tokenRequestData = ComposeData(mpiFields);
                    var tokenSecureHash = string.Empty;
                    try
                    {
                        tokenSecureHash = SecureHash.GenerateSecureHash(tokenRequestData, MwServerConstants.TokenizationSecretKey);
                    }
                    catch (Exception)
                    {
                        throw new SOLRANEXSystemException(MwServerConstants.RequestError);
                    }

                    // The stored token is looked up by the refund's original transaction id. If
                    // none is found and a positive OriginalTxnId exists, that transaction's token
                    // is used. Without any token, cardToken is not assigned here, and the caller's
                    // card data is used instead.
                    var token = TransactionsTokenDBHelper.GetTransactionsToken(txnData.ID);
                    if (token == null)
                    {
                        if (txnData.OriginalTxnId != null && txnData.OriginalTxnId > 0)
                        {
                            token = TransactionsTokenDBHelper.GetTransactionsToken(txnData.OriginalTxnId.GetValueOrDefault());
                        }
                    }

                    if (token != null)
                    {
                        paymentTokenRequest.SecureHash = tokenSecureHash;
                        paymentTokenRequest.Tokens = new List<string> { token.Token };
                        paymentTokenRequest.MessageTypeID = MiGSConstants.MTID;
                        paymentTokenRequest.DateTimeLocalTrxn = DateTimeLocalTrxn;
                        var paymentTokenResponse = TokenizationCommunicator.Instance.SendRequest<GetPaymentTokenRes>(paymentTokenRequest,
                            TokenizationCommunicatorActions.NonSecuredConnection, RequestLanguage);

                        // The token service must return the same token that was sent, or the
                        // refund fails. The matching entry supplies the card number, track 2 data,
                        // chip data, PIN block, expiry date, CVV and holder name used by the card
                        // routes below.
                        if (paymentTokenResponse == null || !paymentTokenResponse.PaymentTokenList.Any(x => x.Token == token.Token))
                        {
                            throw new SOLRANEXSystemException(MwServerConstants.RequestError);
                        }
                        cardToken = paymentTokenResponse.PaymentTokenList.FirstOrDefault(x => x.Token == token.Token);
                    }
                    

                    #endregion
                }
                catch (Exception)
                {
                    throw new SOLRANEXSystemException(MwServerConstants.RequestError);
                }
                #region should be the same cardNumber to be refund

                // With no token, the caller's PAN is masked and must match the masked CardNo
                // stored on the original. For the three China Union formats, this check is
                // skipped, and the stored CardNo and holder name replace the request values
                // instead.
                if (cardToken == null)
                {
                    string newMaskedPan = string.Empty;
                    if (!string.IsNullOrWhiteSpace(requestParameter.PAN))
                    {
                        newMaskedPan = requestParameter.PAN.MaskCard();
                    }
                    if (host.CommunicationMessageFormatName == MessageFormat.AcquireChinaUnion_SOLRANEX.ToString() || host.CommunicationMessageFormatName == MessageFormat.Acquire_China_Union.ToString() ||
                       host.CommunicationMessageFormatName == MessageFormat.Acquire_China_UnionPOS.ToString())
                    {
                        requestParameter.PAN = txnData.CardNo;
                        requestParameter.CardHolderName = txnData.CardHolderName;
                    }
                    else if (string.IsNullOrWhiteSpace(newMaskedPan) || txnData.CardNo != newMaskedPan)
                    {
                        throw new SOLRANEXBusinessException(MwServerConstants.InvalidCardNumber);
                    }
                }
                #endregion


                if (host.CommunicationMessageFormatName == MessageFormat.NBD_ISO.ToString())
                {
                    #region NBD Refund

                    #region Validate(PAN, DateExpiration)

                    // If the NPS details hold an encrypted card number, it is decrypted and
                    // compared with the caller's PAN. A decryption error is swallowed, which
                    // leaves the value empty and skips the comparison. A mismatch is rejected only
                    // when no card token was found.
                    var nPSTransactionDetails = NPSTransactionDetailsDBHelper.GetNPSTransactionDetailsTransactionId(txnData.ID);

                    if (nPSTransactionDetails != null && !string.IsNullOrWhiteSpace(nPSTransactionDetails.EncryptedCardNo))
                    {
                        string oriCard = string.Empty;
                        try
                        {
                            oriCard = RC5DataEncryption.DecryptData(nPSTransactionDetails.EncryptedCardNo);
                        }
                        catch (Exception)
                        {
                        }

                        if (!string.IsNullOrWhiteSpace(oriCard))
                        {
                            if ((requestParameter.PAN != oriCard) && cardToken == null)
                            {
                                throw new SOLRANEXBusinessException(MwServerConstants.InvalidCardNumber);
                            }
                        }
                    }

                    #endregion

                    var nbdOperation = new RefundSaleNPS() { AllowAnonymous = true };
                    var nbdRequest = new RefundSaleNPSReq()
                    {
                        Amount = requestParameter.Amount,
                        CVV = requestParameter.CVV2,
                        DateExpiration = requestParameter.DateExpiration,
                        PAN = requestParameter.PAN,
                        Transaction = txnData,
                        RefundTransactionDetails = transactionDetails
                    };
                    // Token data replaces every card field taken from the request, including the
                    // CVV, which is converted to a string.
                    if (cardToken != null)
                    {
                        nbdRequest.PAN = cardToken.CardNumber;
                        nbdRequest.Track2Data = cardToken.Track2Data;
                        nbdRequest.ICCardSystemRelatedData = cardToken.ICCardSystemRelatedData;
                        nbdRequest.PinBlock = cardToken.PinBlock;
                        nbdRequest.DateExpiration = cardToken.ExpDate;
                        nbdRequest.CVV = Convert.ToString(cardToken.CVV);
                    }
                    var nbdResponse = nbdOperation.ExecuteOperation(nbdRequest);
                    // A null reply means the server could not be reached. A reply that is not
                    // Success throws its first error.
                    if (nbdResponse == null)
                    {
                        throw new SOLRANEXBusinessException(MwServerConstants.ServerConnectionError);
                    }
                    if (nbdResponse.Success != SuccessEnum.Success)
                    {
                        throw new SOLRANEXBusinessException(nbdResponse.Errors.FirstOrDefault());
                    }
                    responseParameter.Success = true;
                    responseParameter.RefNumber = nbdResponse.ExternalTxnId;
                    responseParameter.Message = CacheManager.Instance.GetTransactionResponseDescription((int)ActionCodes.Success);

                    #endregion
                }
                else if (host.CommunicationMessageFormatName == MessageFormat.LYWD_ISO.ToString())
                {
                    #region Lywd Refund

                    // The LYWD route has the same shape as the NBD one, through RefundSaleNPG, but
                    // it does not compare the card with a stored encrypted number.
                    var lywdOperation = new RefundSaleNPG() { AllowAnonymous = true };
                    var lywdRequest = new RefundSaleNPGReq()
                    {
                        Amount = requestParameter.Amount,
                        CVV = requestParameter.CVV2,
                        DateExpiration = requestParameter.DateExpiration,
                        PAN = requestParameter.PAN,
                        Transaction = txnData,
                        RefundTransactionDetails = transactionDetails
                    };
                    if (cardToken != null)
                    {
                        lywdRequest.PAN = cardToken.CardNumber;
                        lywdRequest.Track2Data = cardToken.Track2Data;
                        lywdRequest.ICCardSystemRelatedData = cardToken.ICCardSystemRelatedData;
                        lywdRequest.PinBlock = cardToken.PinBlock;
                        lywdRequest.DateExpiration = cardToken.ExpDate;
                        lywdRequest.CVV = Convert.ToString(cardToken.CVV);
                    }
                    var lywdResponse = lywdOperation.ExecuteOperation(lywdRequest);
                    if (lywdResponse == null)
                    {
                        throw new SOLRANEXBusinessException(MwServerConstants.ServerConnectionError);
                    }
                    if (lywdResponse.Success != SuccessEnum.Success)
                    {
                        throw new SOLRANEXBusinessException(lywdResponse.Errors.FirstOrDefault());
                    }
                    responseParameter.Success = true;
                    responseParameter.RefNumber = lywdResponse.ExternalTxnId;
                    responseParameter.Message = CacheManager.Instance.GetTransactionResponseDescription((int)ActionCodes.Success);

                    #endregion
                }
                else
                {
                    // For every other host, the refund is sent as a generic ISO transaction. The
                    // amount is in minor units, and the time is again in "yyMMddHHmmss".
                    var req = new ExecuteTransactionReq
                    {
                        PAN = requestParameter.PAN,
                        cvv2 = requestParameter.CVV2,
                        DateExpiration = requestParameter.DateExpiration,
                        AmountTrxn = Convert.ToString(AmountConverter.ConvertToPiaster(requestParameter.Amount, decimalFraction)),
                        DateTimeLocalTrxn = DateTime.Now.ToString("yyMMddHHmmss"),
                    };

                    #region ISO

                    // The terminal id comes from the original transaction, but the merchant id
                    // comes from the caller's merchant. Both are formatted with no decimals.
                    req.CardAcceptorTerminalID = txnData.TerminalId.ToString("0");
                    req.CardAcceptorIDcode = requestMerchant.MerchantId.ToString("0");
                    // Random.Next excludes its upper bound, so the trace number runs from 0 to
                    // 9998. "D4" pads it to four digits, so 37 becomes "0037".
                    int traceNumber = new Random().Next(0, 9999);
                    req.SystemTraceNr = traceNumber.ToString("D4");
                    // TransactionNo defaults to the original's RRN. Two of the China Union formats
                    // and INVA_Russia use ExternalReceiptNo instead, while Acquire_China_UnionPOS
                    // keeps the RRN.
                    req.TransactionNo = Convert.ToString(txnData.RRN);
                    req.CurrencyCodeTrxn = Convert.ToString(txnData.CurrencyId);
                    req.HostID = host.HostId.Value;
                    req.ProcessingCode = MiGSConstants.refundPC;
                    req.POSEntryMode = MwServerConstants.ManualEntryMode;
                    req.MessageTypeID = MiGSConstants.MTID;
                    req.IsWebRequest = true;
                    req.OriginalTransactionId = txnData.ID;
                    req.CardHolderName = requestParameter.CardHolderName;
                    req.PushOrderId = requestParameter.PushOrderId;

                    // Token data replaces the request's card fields here as well, along with the
                    // cardholder name.
                    if (cardToken != null)
                    {
                        req.PAN = cardToken.CardNumber;
                        req.Track2Data = cardToken.Track2Data;
                        req.ICCardSystemRelatedData = cardToken.ICCardSystemRelatedData;
                        req.PinBlock = cardToken.PinBlock;
                        req.DateExpiration = cardToken.ExpDate;
                        req.cvv2 = Convert.ToString(cardToken.CVV);
                        req.CardHolderName = cardToken.CardHolderName;
                    }

                    if (host.CommunicationMessageFormatName == MessageFormat.AcquireChinaUnion_SOLRANEX.ToString() || host.CommunicationMessageFormatName == MessageFormat.Acquire_China_Union.ToString())
                    {
                        req.TransactionNo = Convert.ToString(txnData.ExternalReceiptNo);
                    }
                    else if (host.CommunicationMessageFormatName == MessageFormat.INVA_Russia.ToString())
                    {
                        req.TransactionNo = Convert.ToString(txnData.ExternalReceiptNo);
                    }

                    req.RefundReason = transactionDetails.RefundReason;
                    req.RefundSource = transactionDetails.RefundSource;
                    req.RefundUserCreatorId = transactionDetails.RefundUserCreatorId;
                    var operation = new ExecuteTransaction() { AllowAnonymous = true };

                    var response = operation.ExecuteOperation(req);
                    // ActionCode is copied before any check, so the caller sees it even on
                    // failure. A non-empty MWActionCode reports a middleware failure with
                    // MWMessage and returns at once. Otherwise the host's ActionCode must be "00".
                    responseParameter.ActionCode = response.ActionCode;
                    if (!string.IsNullOrWhiteSpace(response.MWActionCode))
                    {
                        responseParameter.Message = response.MWMessage;
                        responseParameter.Success = false;

                        return;
                    }
                    // check action code 
                    if (response.ActionCode != "00")
                    {
                        responseParameter.Message = response.Message;
                        responseParameter.Success = false;
                        return;
                    }
                    else
                    {
                        // Message is set twice, so the cached success text is what the caller
                        // receives. TxnDate is the original transaction's date in "yyMMddHHmmss",
                        // or an empty string when that date is null.
                        responseParameter.AuthCode = response.ApprovalCode;
                        responseParameter.RefNumber = response.TransactionNo;
                        responseParameter.ReceiptNumber = response.RetrievalRefNr;
                        responseParameter.TxnDate = txnData.Date.HasValue ? txnData.Date.Value.ToString("yyMMddHHmmss") : "";
                        responseParameter.Message = response.Message;
                        responseParameter.Success = true;
                        responseParameter.Message = CacheManager.Instance.GetTransactionResponseDescription(
                            (int)ActionCodes.Success);
                        responseParameter.SystemReference = response.SystemReference;
                        responseParameter.NetworkReference = response.TransactionNo;
                        responseParameter.ReceiptNumber = response.RetrievalRefNr;
                        responseParameter.MerchantReference = requestParameter.MerchantReference;

                    }

                    #endregion
                }

                // Only the card routes compute IsEnableRefund. The local QR and P2P routes leave
                // it unset, and the UPG route copies it from the host reply.
                if (responseParameter.Success)
                {
                  

                    responseParameter.IsEnableRefund =  CheckIsEnableRefund(requestParameter, txnData);
                }

                #endregion
            }
            #endregion
        }

        /// <summary>
        /// Tests with a probe of one minor unit whether any further refund is still possible,
        /// counting the refund just made. Several cases turn the answer to false. Multi-refund may
        /// be off for the bank, or RefundEnabled may say no. The original may be flagged IsRefunded
        /// while no refund total is stored. Or the remaining refundable amount may be below 1.
        /// </summary>
        private bool CheckIsEnableRefund(T requestParameter, Transaction txnData)
        {
            bool isEnableRefund = true;


            CheckTransactionForRefund checkTransactionForRefund = new CheckTransactionForRefund();

            var checkTransactionForRefundReq = new CheckTransactionForRefundReq()
            {
                TransactionId = txnData.ID,
                TxnTypeId = txnData.TxnTypeId,
                IsRefunded = txnData.IsRefunded,
                TransactionAmount = txnData.Amount.GetValueOrDefault(),
                Amount = 1,
                BankId = requestMerchant.BankId,
                Lang = RequestLanguage,
                TotalAmountRefunded = txnData.TotalAmountRefunded + AmountConverter.ConvertToPiaster(requestParameter.Amount, decimalFraction),
                Merchant = requestMerchant,
                HostRefId = txnData.HostRefId
            };

            bool EnableMultiRefund = SysConfigurationManager.EnableMultiRefundTransactionPerBank(checkTransactionForRefundReq.BankId.GetValueOrDefault());
            MessageFormat? messageFormat = null;
            // The host's message format is read from the in-memory hosts list. An unknown host
            // gives default(MessageFormat) to RefundEnabled.
            var currHost = MWServer.Instance.HostsFactory.HostsList.FirstOrDefault(x => x.HostRefId == txnData.HostRefId);
            if(currHost!=null)
            {
                messageFormat = currHost.MessageFormat;
            }

            // Because EnableMultiRefund is also tested here on its own, a bank without
            // multi-refund always gets false, whatever RefundEnabled returns.
            bool refundEnabled = EnableMultiRefund && SOLRANEX.Utilities.TransactionTypeUtility.RefundEnabled(checkTransactionForRefundReq.TxnTypeId, checkTransactionForRefundReq.IsRefunded, EnableMultiRefund, checkTransactionForRefundReq.TransactionAmount, checkTransactionForRefundReq.TotalAmountRefunded, messageFormat.GetValueOrDefault() ,txnData.Date);
            if (!refundEnabled)
                isEnableRefund = false;
            decimal TotalAmountRefundForTransaction = TransactionDBHelper.GetTotalAmountRefundForTransaction(checkTransactionForRefundReq.TransactionId);
            if (TotalAmountRefundForTransaction == 0 && checkTransactionForRefundReq.IsRefunded)
            {
                isEnableRefund = false;
            }
            // The remaining amount is the original amount minus refunds already stored, plus tips,
            // plus convenience fees when they are refundable. The stored refunds include the
            // current one.
            var amount = checkTransactionForRefundReq.TransactionAmount - TotalAmountRefundForTransaction;
            // Without an AMS record, only the base amount counts. With one, tips are always added,
            // and convenience fees are added only when CheckEnableRefundWithConvFees allows it.
            // For example, 10000 minus 10000 refunded plus 200 in tips leaves 200, so the probe of
            // 1 still fits.
            var aMSTransactions = AMSTransactionsDBHelper.GetAMSTransactionByTxnId(checkTransactionForRefundReq.TransactionId);
            if (aMSTransactions != null)
            {
                if (checkTransactionForRefund.CheckEnableRefundWithConvFees(checkTransactionForRefundReq.TxnTypeId, checkTransactionForRefundReq.HostRefId, checkTransactionForRefundReq.BankId))
                {
                    amount = amount + aMSTransactions.ConvFees;
                }
                amount = amount + aMSTransactions.Tips;


            }
            // The remaining amount is in minor units, as is the 1-minor-unit probe.
            if (checkTransactionForRefundReq.Amount > amount)
            {
                isEnableRefund = false;
            }

            return isEnableRefund;
        }
        /// <summary>
        /// For basic auth, the source is the merchant user panel and the creator is
        /// RequestUser.UserId. For any other auth type, the source is a web service call and the
        /// creator is null.
        /// </summary>
        private void FillRefundTransactionDetails(T requestParameter, RefundTransactionDetails transactionDetails)
        {
            transactionDetails.RefundReason = requestParameter.RefundReason;
            transactionDetails.RefundSource = (RequestAuthType == Common.Constants.AuthType.BasicAuth)
                ? (int)RefundTransactionSource.MerchantUserPanel
                : (int)RefundTransactionSource.WSCall;
            transactionDetails.RefundUserCreatorId = (RequestAuthType == Common.Constants.AuthType.BasicAuth) ? (int?)RequestUser.UserId : null;
        }

        /// <summary>
        /// The steps run in order: the refund shadow check, building and hashing the transfer
        /// request, the merchant shadow-limit check, and then the PWMS call. A null or unsuccessful
        /// reply runs both failure helpers. A null reply then throws a connection error, while an
        /// unsuccessful one returns its message.
        /// </summary>
        private void CallPWMSRefund(T requestParameter, R responseParameter, Transaction txnData, bool isEnableMultiRefund, RefundTransactionDetails refundTransactionDetails)
        {
            #region ValidateShadowBalanceLimit
            CheckRefundShadowBalanceLimit(requestParameter, txnData);
            #endregion
            #region send to tahweel
            var confirmRefundtReq = new ConfirmRefundTransferReq();
            confirmRefundtReq.ChannelId = CubePwmsChannelId;

            confirmRefundtReq.MID = merchantChannel.MerchantIdForSupportServices.ToString();
            confirmRefundtReq.TID = txnData.TerminalId.ToString("0");
            confirmRefundtReq.Amount = requestParameter.Amount;
            confirmRefundtReq.TahweelTxnId = txnData.ExternalReceiptNo;
            confirmRefundtReq.RefundReason = requestParameter.RefundReason;
            confirmRefundtReq.EnableMultiRefundPerBank = isEnableMultiRefund;
            if (refundTransactionDetails != null)
            {
                confirmRefundtReq.RefundSource = refundTransactionDetails.RefundSource;
                confirmRefundtReq.RefundUserCreatorId = refundTransactionDetails.RefundUserCreatorId;
            }
            // The hash input is Amount, MID and ChannelId, which ComposeData sorts and joins. "N2"
            // gives two decimals with group separators, so 1234.5 becomes "1,234.50" under en-US.
            Dictionary<string, string> requestParameters = new Dictionary<string, string>
            {
                { SecureHashKeys.Amount.ToString(), confirmRefundtReq.Amount.ToString("N2") },
                { SecureHashKeys.MID.ToString(), confirmRefundtReq.MID },
                { SecureHashKeys.ChannelId.ToString(), confirmRefundtReq.ChannelId.ToString()}
            };

            var mpiFields = SecureHashGenerator.ComposeData(requestParameters);
            confirmRefundtReq.SecureHash = Security.SecureHash.GenerateSecureHash(mpiFields, CubePwmsSecretKey);
            // ExternalRequest holds the serialized request before sending, and ExternalResponse
            // holds the reply once a non-null one arrives.
            ExternalRequest = JsonConvert.SerializeObject(confirmRefundtReq);
            #region 583512

            if (currentMerchant != null)
            {
                CheckShadowBalanceLimit(requestParameter, currentMerchant, txnData);
            }
            #endregion

            var confirmRefundtRes = PWMSCommunicator.Instance.SendRequest<ConfirmRefundTransferRes>(confirmRefundtReq, PWMSCommunicatorActions.ConfirmRefundTransfer, RequestLanguage);

            if (confirmRefundtRes == null)
            {
                ShadowBalanceFailTahweel(requestParameter, txnData);
                RefundShadowBalanceFailTahweel(requestParameter, txnData);
                throw new SOLRANEXSystemException(MwServerConstants.ServerConnectionError);
            }

            ExternalResponse = JsonConvert.SerializeObject(confirmRefundtRes);

            if (!confirmRefundtRes.Success)
            {
                ShadowBalanceFailTahweel(requestParameter, txnData);
                RefundShadowBalanceFailTahweel(requestParameter, txnData);
                responseParameter.Success = confirmRefundtRes.Success;
                responseParameter.Message = confirmRefundtRes.Message;
            }
            else
            {
                responseParameter.TxnDate = confirmRefundtRes.TxnDate;
                responseParameter.RefNumber = confirmRefundtRes.ExternalTxnId;
                responseParameter.ReceiverAccountNumber = confirmRefundtRes.ReceiverAccountNumber;
                responseParameter.ReceiverName = confirmRefundtRes.ReceiverName;
                responseParameter.ReceiverScheme = confirmRefundtRes.ReceiverScheme;
                responseParameter.Success = true;
                responseParameter.Message = CacheManager.Instance.GetTransactionResponseDescription((int)ActionCodes.Success);
                responseParameter.SystemReference = txnData.ID;
                responseParameter.NetworkReference = confirmRefundtRes.ExternalTxnId;
                responseParameter.MerchantReference = requestParameter.MerchantReference;
            }
            #endregion
        }

        /// <summary>
        /// Confirmation maps to ConfirmationRefund and Purchase to PurchaseRefund. Every other type
        /// id passes through unchanged, unlike GetTransactionType, which returns 0 for types it
        /// does not map.
        /// </summary>
        private int GetRefundTypeForTahweel(int txnTypeId)
        {
            int refundType = txnTypeId;
            if (txnTypeId == (int)Common.Constants.TransactionTypes.Confirmation)
                refundType = (int)Common.Constants.TransactionTypes.ConfirmationRefund;
            else if (txnTypeId == (int)Common.Constants.TransactionTypes.Purchase)
                refundType = (int)Common.Constants.TransactionTypes.PurchaseRefund;
            return refundType;
        }

        /// <summary>
        /// Passes the current isShadowUpdated to the failure call, with the amount in minor units,
        /// then stores the flag the call returns. This keeps later steps in line with the balance
        /// state.
        /// </summary>
        private void ShadowBalanceFailTahweel(T requestParameter, Transaction txn)
        {
            ValidateShadowBalance validateShadowBalance = new ValidateShadowBalance();
            var res = validateShadowBalance.ShadowBalanceFail(new Common.Message.BalanceManagement.ValidateShadowBalanceReq()
            {
                CurrentMerchant = requestMerchant,
                TxnAmount = AmountConverter.ConvertToPiaster(requestParameter.Amount, decimalFraction).ToString(),
                TerminalId = Convert.ToString(requestParameter.TerminalId),
                TxnTypeId = this.GetRefundTypeForTahweel(txn.TxnTypeId),
                CurrencyId = txn.CurrencyId,
                IsShadowUpdated = isShadowUpdated,
            });

            isShadowUpdated = res.IsShadowUpdated;
        }

        /// <summary>
        /// The flag is stored before Success is tested, so isShadowUpdated reflects the call even
        /// when this method then throws the call's error message.
        /// </summary>
        private void CheckShadowBalanceLimit(T requestParameter, Merchant currentMerchant, Transaction txn)
        {
            ValidateShadowBalance validateShadowBalance = new ValidateShadowBalance();
            var res = validateShadowBalance.ShadowBalanceCheckLimit(new Common.Message.BalanceManagement.ValidateShadowBalanceReq()
            {
                CurrentMerchant = requestMerchant,
                TxnAmount = AmountConverter.ConvertToPiaster(requestParameter.Amount, decimalFraction).ToString(),
                TerminalId = Convert.ToString(requestParameter.TerminalId),
                TxnTypeId = this.GetRefundTypeForTahweel(txn.TxnTypeId),
                CurrencyId = txn.CurrencyId
            },false,false);
            isShadowUpdated = res.IsShadowUpdated;

            if (!res.Success)
            {
                throw new SOLRANEXBusinessException(res.ErrorMessage);
            }
        }


        /// <summary>
        /// Sorts the pairs by key and joins them as key=value with '&amp;'. For example, { b: "2",
        /// a: "1" } gives "a=1&amp;b=2". Null or empty input gives an empty string.
        /// </summary>
        private string ComposeData(Dictionary<string, string> requestParameters)
        {
            string requestData = string.Empty;
            if (requestParameters == null)
                return string.Empty;

            requestData = string.Empty;
            requestParameters = requestParameters.OrderBy(pair => pair.Key).ToDictionary(pair => pair.Key, pair => pair.Value);

            foreach (var parameter in requestParameters)
            {
                requestData += string.Format("{0}={1}&",
                              parameter.Key,
                              parameter.Value);
            }
            return requestData.Trim('&');
        }

        /// <summary>
        /// Runs RefundShadowBalanceCheck with MessageTypeID 0 and throws its error message when it
        /// fails. RefundShadowBalanceFailTahweel makes the same call with MessageTypeID 1.
        /// </summary>
        private void CheckRefundShadowBalanceLimit(T requestParameter, Transaction txn)
        {
            var validateRefundShadowBalance = new ValidateRefundShadowBalance();
            var res = validateRefundShadowBalance.RefundShadowBalanceCheck(new Common.Message.BalanceManagement.ValidateRefundShadowBalanceReq()
            {
                TxnAmount = AmountConverter.ConvertToPiaster(requestParameter.Amount, decimalFraction).ToString(),
                MessageTypeID = 0,
                Transaction = txn,
            });
            if (!res.Success)
            {
                throw new SOLRANEXBusinessException(res.ErrorMessage);
            }
        }

        private void RefundShadowBalanceFailTahweel(T requestParameter, Transaction txn)
        {
            var validateRefundShadowBalance = new ValidateRefundShadowBalance();
            var res = validateRefundShadowBalance.RefundShadowBalanceCheck(new Common.Message.BalanceManagement.ValidateRefundShadowBalanceReq()
            {
                TxnAmount = AmountConverter.ConvertToPiaster(requestParameter.Amount, decimalFraction).ToString(),
                MessageTypeID = 1,
                Transaction = txn,
            });
            if (!res.Success)
            {
                throw new SOLRANEXBusinessException(res.ErrorMessage);
            }
        }

        /// <summary>
        /// Reserves merchant balance, builds the UPG request through the adapter, and sends it to
        /// the UPG host. If the send throws or returns nothing, any reservation is released before
        /// the error goes up. If UPG reports success and balance was reserved, a new refund
        /// transaction is stored, the merchant is notified, the original is flagged and the balance
        /// is settled. If UPG reports failure, the reservation is released.
        /// </summary>
        private void CallUPGPWMSRefund(T requestParameter, R responseParameter, Transaction transaction, RefundTransactionDetails transactionDetails)
        {
            #region call refund

            UPGMessagesAdapter upgMessagesAdapter = new UPGMessagesAdapter();
            ExternalUPGRequestBase externalReq = null;
            ExternalUPGResponseBase externalRes = null;
            var upgReq = new UPGReq();
            HostsCommunicatorWithVariables upgHost = MWServer.Instance.HostsFactory.GetHost(UPGConstants.UPGHost);


            if (transaction == null)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.TransactionNotFound);
            }

            // The returned IsShadowUpdated flag counts as "balance reserved". Every release and
            // settlement below runs only when it is true.
            bool consumedBalanceLimit = ShadowBalanceCheckLimit(transaction, requestMerchant, requestTerminal, true);

            //Fill Adapter
            FillAdapterData(requestParameter, upgMessagesAdapter, upgHost);

            //init payLinkRequest
            InitMessage(requestParameter, upgReq, transaction);

            //convert upg payLinkRequest
            externalReq = upgMessagesAdapter.ConvertToExternalRequest(upgReq, Common.Constants.MessageFormat.UPG);
            // This path is set on the converted request, after the adapter has built it.
            externalReq.ServiceURl = "paylink.svc/api/RefundTransaction";
            ExternalRequest = JsonConvert.SerializeObject(externalReq);
            //get upg payLinkResponse
            try
            {
                externalRes = upgHost.SendMessage(externalReq);
            }
            catch
            {
                // UPG could not be reached or answered an error: the reserved balance is released.
                if (consumedBalanceLimit)
                {
                    UpdateShadowBalanceFail(transaction, requestMerchant);
                }
                throw;
            }
            if (externalRes == null)
            {
                // With no response the reserved balance is released before the connection error
                // is thrown.
                if (consumedBalanceLimit)
                {
                    UpdateShadowBalanceFail(transaction, requestMerchant);
                }
                throw new SOLRANEXSystemException(MwServerConstants.ServerConnectionError);
            }

            //init upg payLinkResponse
            InitResponse(responseParameter, externalRes);

            #endregion
            // What is logged is the mapped response parameter, not the raw UPG reply.
            ExternalResponse = JsonConvert.SerializeObject(responseParameter);

            //update shadow balance
            if (responseParameter.Success && consumedBalanceLimit)
            {
                // GetTransactionType turns the original's type into its refund type. A type that
                // has no mapping is stored as 0.
                int transactionType = GetTransactionType(transaction.TxnTypeId);
                // The new row takes the refunded Amount, the original's mobile number and holder
                // name, the network reference from UPG as its external receipt, the receiver
                // scheme and the original's id.
                Transaction txn = StoreTransaction(requestParameter.Amount, transaction.Mobile, responseParameter.NetworkReference, transaction.CardHolderName, requestMerchant, requestTerminal, transactionType, communicationLogId, responseParameter.ReceiverScheme, transaction.ID);
                // A failure while notifying is only logged, so it cannot undo a refund that has
                // already been stored.
                try
                {
                    // Send message and push notification to the Sender
                    AddNotificationAndPushNotificationForUser(txn);
                }
                catch (Exception ex)
                {
                    LogManager.LogException(ex);
                }
                // The original is flagged as refunded only after the new refund row exists, and
                // the balance is then settled on that new row.
                TransactionIsRefund(transaction);
                ShadowBalanceSucess(txn, currentMerchant, 0, 0);

                if (transactionDetails != null)
                {
                    try
                    {
                        // The saved details take the new refund transaction's id in OriginalTxnId.
                        // A save failure is logged along with the current communication log.
                        transactionDetails.OriginalTxnId = txn.ID;
                        RefundTransactionDetailsDBHelper.SaveRefundTransactionDetails(transactionDetails);
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogException(ex, CurrCommunicationLog);
                    }
                }
            }
            else if (!responseParameter.Success && consumedBalanceLimit)
            {
                UpdateShadowBalanceFail(transaction, requestMerchant);
            }
        }

        /// <summary>
        /// Send message and push notification to the User
        /// </summary>
        /// <param name="txn"></param>
        private void AddNotificationAndPushNotificationForUser(Transaction txn)
        {
            #region sendNotification
            // The push uses the first merchant user profile that has an FBToken. The notification
            // is saved even when no profile has one. A profile whose Lang is set and is not "en"
            // gets the Arabic text; all others get English.
            var fbTokenObj = UserProfileDBHelper.GetMerchantUserProfiles(requestMerchant.MerchantRefId).FirstOrDefault(x => x.FBToken != null);

            var notification = SaveUserNotification(txn);

            if (fbTokenObj != null)
            {
                PushNotificationManager.NotifyAsync(fbTokenObj.FBToken,
                                                       txn.TxnTypeId,
                                                       (fbTokenObj.Lang != null && fbTokenObj.Lang != CUBELang.en.ToString()) ? notification.MessageAr : notification.Message,
                                                       notification.Id,
                                                       (fbTokenObj.Lang != null && fbTokenObj.Lang != CUBELang.en.ToString()) ? CUBELang.ar : CUBELang.en,
                                                       Convert.ToString(txn.ID));
            }
            #endregion
        }

        /// <summary>
        /// The message type comes from the cached transaction type's IsRefund flag. The amount is
        /// converted with the currency list's DecimalPlace but shown with "N" plus decimalFraction,
        /// so a fraction of 2 gives "N2". The English text uses the currency's Describtion and the
        /// Arabic text uses the CurrencyHelper name.
        /// </summary>
        private Common.DbPropertyLayer.UserNotification SaveUserNotification(Common.DbPropertyLayer.Transaction txn)
        {
            var notification = new Common.DbPropertyLayer.UserNotification();
            notification.Date = GetDateTimeZone(merchantBankId: requestMerchant.BankId);
            notification.TransId = txn.ID;
            notification.To = txn.CardNo;
            notification.ToName = (!string.IsNullOrWhiteSpace(txn.CardHolderName)) ? txn.CardHolderName : txn.CardNo;
            notification.From = Convert.ToString(requestMerchant.MerchantId);
            notification.FromName = requestMerchant.MerchantName;
            notification.MerchantRefId = requestMerchant.MerchantRefId;
            var messageType = (CacheManager.Instance.TransactionTypesList.FirstOrDefault(x => x.TransactionTypeId == txn.TxnTypeId).IsRefund) ? NotificationMessagesEnum.MerchantReceivesRefund : NotificationMessagesEnum.MerchantRefunded;

            // get currency name 
            var currency = Framework.Core.CurrencyHelper.GetCurrency(txn.CurrencyId.ToString(), CUBELang.ar);

            var currencyCode = CacheManager.Instance.CurrencyList.FirstOrDefault(s => s.Id == txn.CurrencyId);
            string formatter = "N" + decimalFraction;
            notification.Message = string.Format(GetNotificationMessage(messageType, CUBELang.en), FormatAmount(string.Format("{0:" + formatter + "}", AmountConverter.ConvertFromPiaster(txn.Amount, currencyCode.DecimalPlace)), currencyCode.Describtion), (IsRefund) ? notification.ToName : notification.FromName);
            notification.MessageAr = string.Format(GetNotificationMessage(messageType, CUBELang.ar), FormatAmount(string.Format("{0:" + formatter + "}", AmountConverter.ConvertFromPiaster(txn.Amount, currencyCode.DecimalPlace)), currency), (IsRefund) ? notification.ToName : notification.FromName);

            notification.Id = UserNotificationDBHelper.SaveNotification(notification);
            return notification;
        }

        /// <summary>
        /// Puts the currency before the amount with a space between, so ("10.50", "ABC") gives "ABC
        /// 10.50".
        /// </summary>
        protected string FormatAmount(string amount, string currencyCode)
        {
            return string.Format("{0} {1}", currencyCode, amount);
        }

        /// <summary>
        /// Sets the flag on the entity passed in and saves the whole entity.
        /// </summary>
        private void TransactionIsRefund(Transaction transaction)
        {
            transaction.IsRefunded = true;
            TransactionDBHelper.SaveTransaction(transaction);
        }

        /// <summary>
        /// Copies the caller's fields into the UPG request. Types whose MessageTypeID is "700" or
        /// "600" use the channel's digital QR terminal, and all others use its web terminal. TxnId
        /// comes from ExtraInformation through int.Parse, which throws on non-numeric text, or is 0
        /// when ExtraInformation is null.
        /// </summary>
        private void InitMessage(T requestParameter, UPGReq req, Transaction transaction)
        {
            var transactionType = CacheManager.Instance.TransactionTypesList.FirstOrDefault(x => x.TransactionTypeId == transaction.TxnTypeId);

            req.Amount = requestParameter.Amount;
            req.AmountTrxn = requestParameter.AmountTrxn;
            req.CardHolderName = requestParameter.CardHolderName;
            req.CVV2 = requestParameter.CVV2;
            req.PAN = requestParameter.PAN;
            req.RefundReason = requestParameter.RefundReason;
            if (transactionType != null && (transactionType.MessageTypeID == "700" || transactionType.MessageTypeID == "600"))
            {
                req.TerminalId = merchantChannel.DigitalQRTerminalId.ToString();
            }
            else
            {
                req.TerminalId = merchantChannel.WebTerminalId.ToString();
            }
            req.MerchantId = merchantChannel.UPGMerchantId.ToString();
            req.SecureHash = merchantChannel.UPGSecretKey;
            req.DateTimeLocalTrxn = requestParameter.DateTimeLocalTrxn;
            req.ClientId = requestParameter.ClientId;
            req.IsMobileSDK = requestParameter.IsMobileSDK;
            req.Latitude = requestParameter.Latitude;
            req.Longitude = requestParameter.Longitude;
            #region 440377
            req.TxnId = (transaction.ExtraInformation != null) ? int.Parse(transaction.ExtraInformation) : 0;
            #endregion
            req.RefNumber = requestParameter.RefNumber;
            #region 471940
            req.DateExpiration = requestParameter.DateExpiration;
            req.NetworkReference = requestParameter.NetworkReference;
            req.SystemReference = requestParameter.SystemReference;
            req.MerchantReference = requestParameter.MerchantReference;
            #endregion

            // Set on every request built here.
            req.IsServiceRefund = true;

        }

        private void InitResponse(R responseParameter, ExternalUPGResponseBase responseResult)
        {
            responseParameter.Message = responseResult.Message;
            // UPG returns Success and SystemTxnId as strings. One that cannot be parsed reads as
            // false or 0, so a failed refund still releases the reserved balance.
            responseParameter.Success = bool.TryParse(responseResult.Success, out bool success) && success;
            int.TryParse(responseResult.SystemTxnId, out int systemTxnId);
            responseParameter.SystemTxnId = systemTxnId;
            // The remaining fields, including IsEnableRefund, are copied from the UPG reply
            // unchanged.
            responseParameter.ActionCode = responseResult.ActionCode;
            responseParameter.AuthCode = responseResult.AuthCode;
            responseParameter.ExternalTxnId = responseResult.ExternalTxnId;
            responseParameter.RefNumber = responseResult.RefNumber;
            responseParameter.TxnDate = responseResult.TxnDate;
            responseParameter.ReceiptNumber = responseResult.ReceiptNumber;
            #region
            responseParameter.ReceiverAccountNumber = responseResult.ReceiverAccountNumber;
            responseParameter.ReceiverName = responseResult.ReceiverName;
            responseParameter.ReceiverScheme = responseResult.ReceiverScheme;
            responseParameter.MerchantReference = responseResult.MerchantReference;
            responseParameter.SystemReference = responseResult.SystemReference;
            responseParameter.NetworkReference = responseResult.NetworkReference;
            #endregion

            responseParameter.IsEnableRefund = responseResult.IsEnableRefund;
        }

        /// <summary>
        /// calculate net amount and update balance
        /// </summary>
        /// <param name="transaction"></param>        
        public void ShadowBalanceSucess(Common.DbPropertyLayer.Transaction transaction, Merchant currMerchant, int feeAmount, int tipAmount)
        {
            ValidateShadowBalance validateShadowBalance = new ValidateShadowBalance();

            AMSService amsService = new AMSService();
            var mdrValue = amsService.GetMDRValue(transaction.ID);
            var res = validateShadowBalance.ShadowBalanceSuccess(new Common.Message.BalanceManagement.ValidateShadowBalanceReq()
            {
                CurrentMerchant = currMerchant,
                TxnAmount = transaction.Amount.GetValueOrDefault().ToString(),
                TrxnId = transaction.ID,
                TerminalId = Convert.ToString(transaction.TerminalId),
                TxnTypeId = transaction.TxnTypeId,
                NetAmount = TransactionManager.CalcNetSettlement(transaction.TxnTypeId, Convert.ToDecimal(transaction.Amount), Convert.ToDecimal(transaction.TipAmount), Convert.ToDecimal(transaction.FeeAmount),
                amsService.GetAcquirerFees(Convert.ToDecimal(transaction.Amount), currMerchant.MerchantRefId, currMerchant.BankId, transaction.TxnTypeId, transaction.CurrencyId), mdrValue, currMerchant.BankId.GetValueOrDefault()),
                MDRValue = mdrValue,
                Transaction = transaction,
                CurrencyId = transaction.CurrencyId
            }, true);
        }

        /// <summary>
        /// Returns IsShadowUpdated, not Success, so a failed limit check reports only whether
        /// balance was reserved. A null Amount becomes an empty TxnAmount string. The transaction
        /// type is mapped to its refund type before the call.
        /// </summary>
        public bool ShadowBalanceCheckLimit(Common.DbPropertyLayer.Transaction transaction, Merchant currMerchant,
            Common.DbPropertyLayer.Terminal terminal, bool excludeBalanceLimit = true, bool withoutBalanceUpdate = false)
        {
            ValidateShadowBalance validateShadowBalance = new ValidateShadowBalance();

            var res = validateShadowBalance.ShadowBalanceCheckLimit(new Common.Message.BalanceManagement.ValidateShadowBalanceReq()
            {
                CurrentMerchant = currMerchant,
                TxnAmount = transaction.Amount.ToString(),
                TerminalId = Convert.ToString(terminal.TerminalId),
                TxnTypeId = GetTransactionType(transaction.TxnTypeId),
                CurrencyId=transaction.CurrencyId
            }, excludeBalanceLimit, withoutBalanceUpdate);

            return res.IsShadowUpdated;

        }
        /// <summary>
        /// Purchase maps to PurchaseRefund, Confirmation and CashIn to ConfirmationRefund, CashOut
        /// to CashOutRefund and P2P to WalletRefund. Any other id gives 0.
        /// </summary>
        private int GetTransactionType(int TxnTypeId)
        {
            int transactionType = 0;
            if (TxnTypeId == (int)Common.Constants.TransactionTypes.Purchase)
            {
                transactionType = (int)Common.Constants.TransactionTypes.PurchaseRefund;
            }
            else if (TxnTypeId == (int)Common.Constants.TransactionTypes.Confirmation)
            {
                transactionType = (int)Common.Constants.TransactionTypes.ConfirmationRefund;
            }
            else if (TxnTypeId == (int)Common.Constants.TransactionTypes.CashIn)
            {
                transactionType = (int)Common.Constants.TransactionTypes.ConfirmationRefund;
            }
            else if (TxnTypeId == (int)Common.Constants.TransactionTypes.CashOut)
            {
                transactionType = (int)Common.Constants.TransactionTypes.CashOutRefund;
            }
            else if (TxnTypeId == (int)Common.Constants.TransactionTypes.P2P)
            {
                transactionType = (int)Common.Constants.TransactionTypes.WalletRefund;
            }
            return transactionType;
        }

        /// <summary>
        /// restore balance from consumed balance
        /// </summary>
        /// <param name="transaction"></param>
        private void UpdateShadowBalanceFail(Transaction transaction, Merchant currMerchant)
        {
            ValidateShadowBalance validateShadowBalance = new ValidateShadowBalance();

            AMSService amsService = new AMSService();
            var mdrValue = amsService.GetMDRValue(transaction.ID);
            validateShadowBalance.UpdateShadowBalanceFail(new Common.Message.BalanceManagement.ValidateShadowBalanceReq()
            {
                CurrentMerchant = currMerchant,
                TxnAmount = transaction.Amount.GetValueOrDefault().ToString(),
                TrxnId = transaction.ID,
                TerminalId = transaction.TerminalId.ToString(),
                TxnTypeId = GetTransactionType(transaction.TxnTypeId),
                NetAmount = TransactionManager.CalcNetSettlement(transaction.TxnTypeId, Convert.ToDecimal(transaction.Amount), Convert.ToDecimal(transaction.TipAmount), Convert.ToDecimal(transaction.FeeAmount),
                amsService.GetAcquirerFees(Convert.ToDecimal(transaction.Amount), currMerchant.MerchantRefId, currMerchant.BankId, transaction.TxnTypeId, transaction.CurrencyId), mdrValue, currMerchant.BankId.GetValueOrDefault()),
                MDRValue = mdrValue,
                Transaction = transaction,
                CurrencyId = transaction.CurrencyId
            }, Convert.ToDecimal(currMerchant.MerchantRefId));
        }

        /// <summary>
        /// Builds and saves a new approved transaction (ResponseCode 0) dated in the bank's time
        /// zone. The amount is converted to minor units with decimalFraction. The currency is fixed
        /// to 818, and the branch comes from the first terminal-merchant row for the terminal's
        /// node. The database id is written back before the row is returned.
        /// </summary>
        private Transaction StoreTransaction(decimal amount, string mobileNumber, string reference, string senderName, Common.DbPropertyLayer.Merchant merchant, Common.DbPropertyLayer.Terminal terminal, int TxnTypeId, long communicationLogId, string SenderSchemeName, long originalTxnId)
        {

            Transaction txn = new Transaction();
            txn.Date = GetDateTimeZone(merchantBankId: merchant.BankId);
            txn.Amount = AmountConverter.ConvertToPiaster(amount, decimalFraction);
            txn.MerchantId = merchant.MerchantId;
            #region
            txn.MerchantRefId = merchant.MerchantRefId;
            #endregion
            txn.TerminalId = terminal.TerminalId;
            #region
            txn.TerminalNodeId = terminal.NodeId;
            txn.CurrencyId = 818;
            #endregion
            txn.ResponseCode = 0;
            txn.Mobile = mobileNumber;
            txn.TxnTypeId = TxnTypeId;
            txn.ExternalReceiptNo = reference;
            txn.CardHolderName = senderName;
            txn.TahweelSchemeName = SenderSchemeName;
            #region
            txn.AggregatorId = merchant.AggregatorId;
            txn.OriginalTxnId = originalTxnId;
            var merchantBranch = TerminalMerchantDBHelper.GetTerminalMerchantByNodeId(terminal.NodeId).FirstOrDefault();
            if (merchantBranch != null) txn.MerchantBranchId = merchantBranch.MerchantBranchId;
            #endregion
            txn.ID = TransactionDBHelper.SaveTransaction(txn);

            return txn;
        }


        #endregion

        #region private members
        /// <summary>
        /// Set by the card-token lookup in ExecuteInternal and read by the NBD, LYWD and ISO card
        /// routes in place of request card data.
        /// </summary>
        public CardTokens cardToken = null;
        /// <summary>
        /// Starts at 0 and is passed to StoreTransaction as the communication log id.
        /// </summary>
        public long communicationLogId = 0;
        /// <summary>
        /// Set from the original transaction's currency in ExecuteInternal before any conversion in
        /// this class runs.
        /// </summary>
        private int decimalFraction;
        /// <summary>
        /// The merchant that owns the original transaction, which may differ from the caller's
        /// merchant.
        /// </summary>
        private Merchant currentMerchant = null;
        /// <summary>
        /// Tracks whether merchant balance is currently reserved. It is updated after each
        /// shadow-balance call so that later calls receive the current state.
        /// </summary>
        private bool isShadowUpdated;
        #endregion
    }
}
