/*
 * Answers an order-details inquiry for a payment link. The request is checked, and missing
 * merchant and terminal ids are filled from the stored QR order. The invoice host is then asked
 * for the order by POID and its reply is copied into the response. On success the reply is
 * enriched from local data: merchant name and address, channel flags, Tahweel and mVisa
 * availability, installment BINs in testing mode, order documents and the logo. The overrides
 * share inherited state (errors, bankId, requestMerchant, merchantChannel, requestTerminal), and
 * CallINVCHost reads the bankId that BeforeExecute sets.
 */
using Common.Constants;
using Common.Exceptions;
using Common.Message.IntegrationMessages.Invoice;
using Framework.Core;
using Framework.Definitions;
using Framework.Manager;
using Common.Message.CubeMessages.PayLink;
using Common.Message.MerchantMessages;
using Newtonsoft.Json;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.MerchantManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Common.DbPropertyLayer;
using SOLRANEX.DBHelper;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>
    /// Generic over the inquiry request and response types, so derived message types can reuse the
    /// same flow; both need a parameterless constructor.
    /// </summary>
    public class FetchOrderDetailsService<T, R> : PayLinkOperationBase<T, R>
        where T : Common.Message.CubeMessages.PayLink.OrderDetailsInqReq, new()
        where R : Common.Message.CubeMessages.PayLink.OrderDetailsInqRes, new()
    {
        protected override void ValidateRequest(T requestParameter)
        {
            // A null request fails at once; every other missing field is gathered in errors so the
            // caller sees them all in one message.
            if (requestParameter == null)
            {
                throw new SOLRANEXSystemException(MwServerConstants.InvalidRequest);

            }

            if (string.IsNullOrWhiteSpace(requestParameter.DateTimeLocalTrxn))
            {
                errors.Add(MwServerConstants.DateTimeLocalTrxn);
            }

            if (string.IsNullOrWhiteSpace(requestParameter.POID))
            {
                errors.Add(InvoiceCloudCommunicatorErrorsConstants.InvalidFetchOrderDetailsPoid);
            }

            // With no positive ClientId the caller must give merchant and terminal ids. With one,
            // they may be left out and BeforeExecute resolves them from the QR order.
            if (requestParameter.ClientId <= 0)
            {
                if (string.IsNullOrWhiteSpace(requestParameter.MerchantId))
                {
                    errors.Add(MwServerConstants.MerchantId);
                }

                if (string.IsNullOrWhiteSpace(requestParameter.TerminalId))
                {
                    errors.Add(MwServerConstants.TerminalId);
                }
            }

            if (errors.Any())
            {
                StringBuilder error = new StringBuilder();
                foreach (string er in errors)
                {
                    // Each field gets a leading comma and Trim(',') strips the outer ones: errors
                    // A and B give ",A,B", which becomes "A,B".
                    error.Append("," + er);
                }
                throw new SOLRANEXSystemException(string.Format(MwServerConstants.RequestFieldsRequiredError, error.ToString().Trim(',')));
            }

        }

        protected override void BeforeExecute(T requestParameter, R responseParameter)
        {
            // The replay check runs before auth and terminal resolution, using the terminal id and
            // local timestamp exactly as sent.
            ValidateRequestReplay(requestParameter.TerminalId, requestParameter.DateTimeLocalTrxn, CurrCommunicationLog);
            if (LogRequest)
            {
                FillInternalRequest(requestParameter);
            }

            if (!AllowAnonymous)
            {
                CheckRequestAuth(requestParameter);
            }

            // If either id is missing, both are overwritten from the first stored QR order for
            // this POID, so a partial pair never mixes caller and stored values.
            if(string.IsNullOrEmpty(requestParameter.TerminalId) || string.IsNullOrEmpty(requestParameter.MerchantId))
            {
                List<QROrderDetails> qROrderDetails = QROrderDBHelper.GetQROrderByOrderId(requestParameter.POID);
                if (qROrderDetails != null && qROrderDetails.Any())
                {
                    requestParameter.MerchantId = qROrderDetails.FirstOrDefault().MerchantID;
                    requestParameter.TerminalId = qROrderDetails.FirstOrDefault().TerminalID;
                }
                else
                {
                    // The unknown order is only recorded in errors here; the method itself goes on
                    // to terminal validation.
                    errors.Add(MwServerConstants.InvalidOrder);
                }
            }

            // Sets bankId, which later feeds the configuration lookup for consumer notifications
            // and the installment BIN list.
            ValidateTerminalWithMerchant(requestParameter, out bankId);

            base.GetSystemMode();
        }

        protected override void CallINVCHost(T requestParameter, R responseParameter)
        {
            var req = new Common.Message.IntegrationMessages.Invoice.OrderDetailsInqExternalReq()
            {
                POID = requestParameter.POID,
                VisitorDomain = requestParameter.VisitorDomain,
                PaymentMethodFromLightBox = requestParameter.PaymentMethodFromLightBox
            };

            // The outgoing host request is kept as JSON in ExternalRequest; the reply is stored
            // the same way once it arrives.
            ExternalRequest = JsonConvert.SerializeObject(req);

            var response = InvoiceCloudCommunicator.Instance.SendRequest<Common.Message.IntegrationMessages.Invoice.OrderDetailsInqExternalRes>(
            req, InvoiceCloudCommunicatorServices.OrderDetailsInqExternal, RequestLanguage, false);

            // A null reply means no answer came from the host and is raised as a connection error
            // rather than a failed order.
            if (response == null)
            {
                throw new SOLRANEXSystemException(MwServerConstants.ServerConnectionError);
            }
            ExternalResponse = JsonConvert.SerializeObject(response);
            // Success, Message and OrderStatus are copied even on failure; every other field is
            // filled only when the host reports success.
            responseParameter.Success = response.Success;
            responseParameter.Message = response.Message;
            responseParameter.OrderStatus = response.OrderStatus;
            if (responseParameter.Success)
            {
                responseParameter.Id = response.Id;
                responseParameter.Amount = response.Amount;
                responseParameter.BillerRefNumber = response.BillerRefNumber;
                responseParameter.CallBackURL = response.CallBackURL;
                responseParameter.Currency = response.Currency;
                responseParameter.IsPaid = response.IsPaid;
                responseParameter.MerchantId = response.MerchantId;
                // The Arabic name is used only when the request language is Arabic and that name
                // is not blank; otherwise the default name is returned.
                responseParameter.MerchantName = RequestLanguage == CUBELang.Arabic && !string.IsNullOrWhiteSpace(requestMerchant.MerchantNameAr)
                    ? requestMerchant.MerchantNameAr : requestMerchant.MerchantName;
                // If no cached state matches StateId, the null name adds nothing, so address "X"
                // yields "X - ".
                responseParameter.MerchantAddress = requestMerchant.Address1 + " - " + CacheManager.Instance.StateList.FirstOrDefault(x => x.Id == requestMerchant.StateId)?.Name;
                responseParameter.NotificationMethod = response.NotificationMethod;
                responseParameter.NotificationValue = response.NotificationValue;
                responseParameter.PayerName = response.PayerName;
                responseParameter.PaymentMethod = response.PaymentMethod;
                responseParameter.TerminalId = response.TerminalId;
                responseParameter.TerminalPublicKey = response.TerminalPublicKey;
                responseParameter.Is3DS = merchantChannel.Enforce3DSecure;
                responseParameter.MaxNumberOfPayment = response.MaxNumberOfPayment;
                responseParameter.PayerAddress = response.PayerAddress;
                responseParameter.PreferredDate = response.PreferredDate;
                responseParameter.YallaPay = merchantChannel.YallaPay;
                responseParameter.IsBenefit = merchantChannel.IsBenefit;
                responseParameter.IsPayOnDelivery = requestTerminal.IsPayOnDelivery;
                responseParameter.ExpiryDateTime = response.ExpiryDateTime;
                responseParameter.CreationTime = response.CreationTime;
                responseParameter.Description = response.Description;
                responseParameter.YallaCode = response.YallaCode;
                responseParameter.ForceSendEmailToConsumer = SysConfigurationManager.GetConfParamBool(ConfParameterConstants.ForceSendOrderNotificationToConsumer, bankId);


                bool IsTahweel = false;
                bool IsmVisa = false;
                Terminal term = null;


                if (!string.IsNullOrWhiteSpace(response.TerminalId))
                {
                    // The host gives the terminal id as text; it is parsed as decimal and floored,
                    // so "1234.7" looks up 1234. A failed parse leaves term null and both wallet
                    // flags false.
                    decimal termcode = 0;
                    if (decimal.TryParse(response.TerminalId, out termcode))
                    {
                        term = TerminalDBHelper.GetTerminalByTerminalId(Math.Floor(termcode));
                    }

                }



                if (term != null)
                {

                    BankConfiguration bankConfiguration = CacheManager.Instance.GetBankConfiguration(requestMerchant.BankId.GetValueOrDefault());

                    // A static terminal is judged on its own Tahweel and mVisa flags and
                    // suspensions, and only when the bank enables at least one of these QR
                    // wallets.
                    if (term.TerminalTypeId == (int)TerminalTypes.STATIC && (term.IsTahweel || term.IsMVisa) && (bankConfiguration.DigQR_IsmVisa || bankConfiguration.DigQR_IsTahweel))
                    {
                        // Every condition must hold: IsDigQR, DigQR_IsTahweel and term.IsTahweel
                        // true with SuspendTahweel false gives true; any single false gives false.
                        IsTahweel = bankConfiguration.IsDigQR && bankConfiguration.DigQR_IsTahweel && term.IsTahweel && !term.SuspendTahweel;
                        IsmVisa = bankConfiguration.IsDigQR && bankConfiguration.DigQR_IsmVisa && term.IsMVisa && !term.SuspendmVisa;
                    }
                    else if (term.TerminalTypeId != (int)TerminalTypes.STATIC && (term.IsTahweel || term.IsMVisa) && (bankConfiguration.DigQR_IsmVisa || bankConfiguration.DigQR_IsTahweel))
                    {
                        // A non-static terminal also depends on its node terminal, found by
                        // DigQRNodeId, with 0 used when no id is set.
                        var node = TerminalDBHelper.GetTerminal(term.DigQRNodeId.GetValueOrDefault());
                        // With no node found, both flags stay false.
                        if(node != null)
                        {
                            
                            IsTahweel = bankConfiguration.IsDigQR && bankConfiguration.DigQR_IsTahweel && term.IsTahweel && node.IsTahweel && !node.SuspendTahweel;
                            IsmVisa = bankConfiguration.IsDigQR && bankConfiguration.DigQR_IsmVisa && term.IsMVisa && node.IsMVisa && !node.SuspendmVisa;
                        }
                    }
                }

                // In testing mode a UPG channel takes Tahweel and mVisa from the UPG account data,
                // replacing the values worked out above.
                if (CacheManager.Instance.ProductInfo.SystemMode == (int)SystemMode.Testing)
                {
                    if (merchantChannel.IsUPG)
                    {
                        var upgAccountData = UPGAccountDataDBHelper.GetUPGAccountData(merchantChannel.UPGAccountId);
                        IsTahweel = upgAccountData.IsMeezaDigitalEnabled;
                        IsmVisa = upgAccountData.IsmVisaEnabled;
                    }
                    // The installment BIN list is filled only in testing mode and holds just the
                    // Bin values for the request's bank.
                    responseParameter.InstallmentBinList = InstallmentBinDBHelper.GetInstallmentBinByBankId(bankId.Value).Select(s => s.Bin).ToList();
                }
                responseParameter.IsPresentment = merchantChannel.IsPresentment;


                // Documents are looked up by the order Id the host returned; when none exist the
                // download fields stay unset.
                OrderDocuments orderDocuments = OrderDocumentDBHelper.GetOrderDocuments(responseParameter.Id);
                if(orderDocuments != null )
                {
                    responseParameter.DownloadFilePath = orderDocuments.DocumentFilePath;
                    responseParameter.DownloadFileName = orderDocuments.DocumentFileName;
                    responseParameter.DownloadFileDescription = orderDocuments.FileDescription;
                }

                // The wallet flags are written after the testing-mode override so the final values
                // reach the response.
                responseParameter.IsmVisa = IsmVisa;
                responseParameter.IsTahweel = IsTahweel;

                responseParameter.TermsAndConditions = merchantChannel.TermsAndConditions;
                responseParameter.TermsAndConditionsEnabled = merchantChannel.TermsAndConditionsEnabled;

                if (requestMerchant.Logo != null)
                {
                    // The logo bytes are sent inline as a base64 data URI labelled image/gif; a
                    // null logo leaves MerchantLogo unset.
                    responseParameter.MerchantLogo = string.Format("data:image/gif;base64,{0}", Convert.ToBase64String(requestMerchant.Logo));

                }


            }
        }

        /// <summary>
        /// Only the POID goes into the secure hash data, so the other request fields are not
        /// covered by that hash.
        /// </summary>
        protected override System.Collections.Generic.Dictionary<string, string> GetSecureHashData(T requestParameter)
        {
            return new System.Collections.Generic.Dictionary<string, string>
            {
                { MwServerConstants.POID, requestParameter.POID },
            };
        }
    }
}
