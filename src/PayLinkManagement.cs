/*
 * Handles a set of pay-link requests, each through a pair of classes: a generic operation class
 * with the logic, and a non-generic class that fixes it to its request and response message types.
 * Most operations derive from PayLinkOperationBase and put their work in ExecuteInternal or
 * CallINVCHost, reading the requestMerchant and requestTerminal already resolved on the base. They
 * report failure by throwing a SOLRANEX exception. Account registration and currency listing
 * derive from CubeOperationBase. Registration validates in ValidateRequest and records the outcome
 * in a field that its Execute checks first. The other operations call outside hosts or services
 * and copy the reply fields into the response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using SOLRANEX.HostsCommunicatorEngine;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages;
using Common.Constants;
using Framework.Core;
using Framework.Definitions;
using Framework.Manager;
using SOLRANEX.Adapters;
using SOLRANEX.DBHelper;
using SOLRANEX.LookupManagement;
using SOLRANEX.TerminalManagement;
using SOLRANEX.Utilities;
using Common.Message.CubeMessages.PayLink;
using System.Xml.Serialization;
using SOLRANEX.Security;
using SOLRANEX.MerchantManagement;
using Common.Message;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>
    /// Registers a merchant or biller user with the identity service. ValidateRequest must run
    /// before Execute because it sets isRequestValid, and Execute refuses to go on without it.
    /// Every failure comes back through responseParameter.Message and Success = false instead of an
    /// exception.
    /// </summary>
    public class MOMOPayRegisterAccountService<T, R> : CubeOperationBase<T, R>
          where T : AccountRegisterReq, new()
          where R : AccountRegisterRes, new()
    {
        /// <summary>
        /// Collects the names of missing or invalid fields found during validation, and is joined
        /// into one error message.
        /// </summary>
        protected List<string> errors = new List<string>();
        protected long currCommunicationLog = 0L;
        /// <summary>
        /// Set by ValidateRequest and read by Execute; it stays false unless every check passed.
        /// </summary>
        protected bool isRequestValid = false;
        protected Exception validationEx = null;

        /// <summary>
        /// Exceptions thrown here never reach the caller: they are logged and only isRequestValid
        /// stays false. The request error then shows up later, in Execute.
        /// </summary>
        protected override void ValidateRequest(T requestParameter)
        {
            try
            {
                if (requestParameter == null)
                {
                    throw new SOLRANEXSystemException(MwServerConstants.InvalidRequest);

                }
                if (string.IsNullOrWhiteSpace(requestParameter.UserName))
                {
                    errors.Add(MwServerConstants.UserName);
                }
                // RoleType passes only when it is Merchant or Biller; any other role adds a
                // RoleType error.
                if (string.IsNullOrWhiteSpace(requestParameter.RoleType.ToString()) || (requestParameter.RoleType != RolesEnum.Merchant && requestParameter.RoleType != RolesEnum.Biller))
                {
                    errors.Add(MwServerConstants.RoleType);
                }
                if (errors.Any())
                {
                    // Joins the error names as ",A,B" and then trims the commas from both ends, so
                    // the message holds "A,B".
                    StringBuilder missingFields = new StringBuilder();
                    foreach (var item in errors)
                    {
                        missingFields.Append("," + item);
                    }

                    throw new SOLRANEXSystemException(string.Format(MwServerConstants.RequestFieldsRequiredError, missingFields.ToString().Trim(new Char[] { ',' })));
                }
                isRequestValid = true;
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, 0L, null);
                isRequestValid = false;


            }
        }


        protected override void Execute(T requestParameter, R responseParameter)
        {

            try
            {
                // This covers both a null request and failed field checks in ValidateRequest. The
                // message is the InvalidRequest constant, and the generic catch below matches it
                // to give InvalidRequestError.
                if (!isRequestValid)
                {
                    throw new Exception(MwServerConstants.InvalidRequest);
                }
                // A non-blank Password is taken as encrypted and goes through AesGcm256.decrypt.
                // Otherwise the plain ClearPassword field is used.
                var strPassword = !string.IsNullOrWhiteSpace(requestParameter.Password) ? AesGcm256.decrypt(requestParameter.Password) : requestParameter.ClearPassword;

                if (string.IsNullOrWhiteSpace(strPassword))
                {
                    throw new Exception("Invalid Password");
                }

                // Only a Strong score is accepted; weaker passwords fail with the
                // PasswordNotMatched business constant.
                if ((ValidatePassword.CheckStrength(strPassword) != ValidatePassword.PasswordScore.Strong))
                {
                    throw new SOLRANEXSystemException(BusinessExceptionConstants.PasswordNotMatched);
                }


                var registrationMsg = new Common.Message.IntegrationMessages.Identity.RegisterRequest()
                {
                    Password = strPassword,
                    RoleType = requestParameter.RoleType,
                    UserName = requestParameter.UserName
                };

                var result = IdentityCommunicator.Instance.SendRequest<Common.Message.CubeMessages.PayLink.RegisterRes>(registrationMsg, IdentityCommunicatorActions.Register, this.RequestLanguage);
                // A failed call with a message from the service surfaces that message to the
                // client as a business error. A null result, or one with no message, becomes a
                // generic exception and so UnexpectedError.
                if (result == null || !result.Success)
                {
                    if (!string.IsNullOrWhiteSpace(result?.Message))
                    {
                        throw new SOLRANEXBusinessException(result.Message);
                    }
                    throw new Exception("Server Error");
                }

                responseParameter.Role = result.Role;
                responseParameter.Name = result.Name;
                responseParameter.AuthToken = result.AuthToken;
                responseParameter.Success = true;

            }
            catch (SOLRANEXBusinessException pbe)
            {
                responseParameter.Message = pbe.Message;
                responseParameter.Success = false;
            }
            catch (Exception ex)
            {

                // Other exceptions are mapped to a localized message. An exception whose text
                // equals InvalidRequest, as thrown above for an invalid request, gives
                // InvalidRequestError; everything else gives UnexpectedError.
                string responseMessage = GetErrorMessage(ex.Message.Equals(MwServerConstants.InvalidRequest) ? ErrorMessagesEnum.InvalidRequestError : ErrorMessagesEnum.UnexpectedError);

                responseParameter.Message = responseMessage;
                responseParameter.Success = false;

            }


        }
    }



    /// <summary>
    /// Fixes the MoMo Pay registration operation to MoMoPayRegisterReq and MoMoPayRegisterRes.
    /// </summary>
    public class MoMoPayRegisterService : MoMoPayRegisterService<Common.Message.CubeMessages.PayLink.MoMoPayRegisterReq, Common.Message.CubeMessages.PayLink.MoMoPayRegisterRes>
    {

    }

    /// <summary>
    /// Starts a MoMo Pay registration for a mobile number on a master merchant account. The host's
    /// answer only acknowledges the request; the outcome is tracked later through a pending entry
    /// and a stored callback record, both keyed by one generated GUID.
    /// </summary>
    public class MoMoPayRegisterService<T, R> : PayLinkOperationBase<T, R>
        where T : MoMoPayRegisterReq, new()
        where R : MoMoPayRegisterRes, new()
    {
        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            // decimal.Parse throws on a MerchantId that is not numeric, before any merchant checks
            // run.
            var merchant = MerchantDBHelper.GetMerchantByMerchantId(decimal.Parse(requestParameter.MerchantId));
            // The merchant must exist, be flagged for MoMo Pay and have a linked MoMo Pay account,
            // or the request is rejected as InvalidMerchant.
            if (merchant == null || !merchant.IsMoMoPay || !merchant.MomoPayAccountId.HasValue)
            {
                throw new SOLRANEXException(MwServerConstants.InvalidMerchant);
            }
            var merchantAccount = MomoPayAccountDbHelper.GetMomoPayAccount(merchant.MomoPayAccountId.Value);
            if (!merchantAccount.IsMaster)
            {
                throw new SOLRANEXException(MwServerConstants.InvalidMasterMerchant);
            }
            // Picks the first configured host that uses the MOMOPay message format and belongs to
            // the merchant's bank. Having none means the environment is not set up for this bank.
            var momoPayHostId = MWServer.Instance.HostsFactory.HostsList.FirstOrDefault(s => s.MessageFormat == MessageFormat.MOMOPay && s.BankId == merchant.BankId)?.HostID;
            if (!momoPayHostId.HasValue)
            {
                throw new SOLRANEXException(MwServerConstants.InvalidEnvironment);
            }
            var host = MWServer.Instance.HostsFactory.GetHost((int)momoPayHostId);
            if (host == null)
            {
                throw new SOLRANEXException(MwServerConstants.HostNotExist);
            }
            MessagesAdapter adapter = MessagesAdapter.CreateAdapter(host.MessageType, host.MessageFormat);
            // This one GUID ties the flow together. It is the host's RequestReferenceId, the
            // callback record's IdGuid, the key in PendingRequests and the ReferenceNumber
            // returned to the client.
            Guid registrationId = Guid.NewGuid();
            var hostConfigurations = new MOMOPayConfigurations
            {
                TransactionType = MOMOPayConstants.MOMOPayTransactionType.Light,
                RequestReferenceId = registrationId.ToString(),
                MerchantLoginValue = requestParameter.MobileNumber
            };
            var inResponse = new ExecuteTransactionRes();
            // No request message is passed; everything the host needs travels in
            // hostConfigurations.
            var extResponse = host.SendMessage(null, hostConfigurations);
            adapter.ConvertFromExternalResponse(extResponse, inResponse);
            // Anything but the MiGS success action code aborts. The host's message becomes a
            // business error when present, and a generic "Error" otherwise.
            if (inResponse?.ActionCode != MiGSConstants.SuccessActionCode)
            {
                if (inResponse.Message != null) throw new SOLRANEXBusinessException(inResponse.Message);
                throw new SOLRANEXException("Error");
            }
            // The callback record is stored as Pending, with the type Registration and the base
            // ExternalRequest text, before the in-memory pending entry is added.
            MomoPayCallBackRequestDBHelper.SaveMomoPayCallBackRequest(new MomoPayCallBackRequest()
            {
                IdGuid = registrationId,
                CallBackType = (int)MOMOPayConstants.MOMOPayCallBackRequestType.Registration,
                CallBackStatus = (int)MOMOPayConstants.MOMOPayCallBackRequestStatus.Pending,
                MerchantRefId = null,
                RequestStr = ExternalRequest,
                MobileNumber = requestParameter.MobileNumber,
                HostRefId = host.HostRefId
            });
            // The pending entry is due five minutes from now in local time. It carries the host's
            // UniqueReferenceNumber as AuthReqId plus the client's FBToken and CallBackURL.
            MoMoPayCallBackManager.PendingRequests.TryAdd(registrationId, new PendingRequest
            {
                RunTime = DateTime.Now.AddMinutes(5),
                CallBackType = (int)MOMOPayConstants.MOMOPayCallBackRequestType.Registration,
                AuthReqId = inResponse.UniqueReferenceNumber,
                MobileNumber = requestParameter.MobileNumber,
                FBToken = requestParameter.FBToken,
                CallBackURL = requestParameter.CallBackURL,
                HostId = host.HostID
            });
            responseParameter.ReferenceNumber = registrationId.ToString();
            responseParameter.Success = true;
        }
    }

    /// <summary>
    /// Fixes the Benefit payment operation to PayByBenefitReq and PayByBenefitRes.
    /// </summary>
    public class PayByBenefitService : PayByBenefitService<Common.Message.CubeMessages.PayLink.PayByBenefitReq, Common.Message.CubeMessages.PayLink.PayByBenefitRes>
    {

    }

    public class PayByBenefitService<T, R> : PayLinkOperationBase<T, R>
         where T : Common.Message.CubeMessages.PayLink.PayByBenefitReq, new()
         where R : Common.Message.CubeMessages.PayLink.PayByBenefitRes, new()
    {


        /// <summary>
        /// Sends an auth-and-capture payment to the Benefit host using the merchant's stored
        /// Benefit credentials. A success status triggers a shadow-balance limit check, and the
        /// host's status fields are then copied into the response.
        /// </summary>
        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            #region calling benifit pay host 





            // The Benefit host is found by message format alone, not by merchant or bank.
            HostsCommunicatorWithVariables dstHost = MWServer.Instance.HostsFactory.GetHostByMessageFormat(MessageFormat.Benefit);
            if (dstHost == null)
                throw new SOLRANEXBusinessException(MwServerConstants.HostNotExist);

            var benefitAccCred = BenefitAccountDBHelper.GetBenefitAccountByMerchantID(Convert.ToDecimal(requestParameter.MerchantId));

            BenefitConfigurations benefitConf = new BenefitConfigurations();
            // Every stored credential field is passed through RC4DataEncryption.DecryptData before
            // it goes into the host configuration.
            benefitConf.TranportalID = RC4DataEncryption.DecryptData(benefitAccCred.TranportalID);
            benefitConf.TranportalPassword = RC4DataEncryption.DecryptData(benefitAccCred.Password);
            benefitConf.ResourceKey = RC4DataEncryption.DecryptData(benefitAccCred.ResourceKey);
            benefitConf.URL = RC4DataEncryption.DecryptData(benefitAccCred.URL);
            benefitConf.IV = RC4DataEncryption.DecryptData(benefitAccCred.IV);

            // The adapter type comes from the message pair mapped to ExecuteTransaction_Req,
            // combined with the host's message format.
            MessagesAdapter adapt = MessagesAdapter.CreateAdapter((MessageType)CubeMessageToHostMessagePair.MessagePair[(int)MessageTypes.ExecuteTransaction_Req], dstHost.MessageFormat);
            ExecuteTransactionReq InReq = new ExecuteTransactionReq();
            // Left-pads the currency code with zeros to three characters, so "48" becomes "048".
            InReq.CurrencyCodeTrxn = requestParameter.Currency.PadLeft(3, '0');
            InReq.ActionCode = ((int)MiGSExecuteTxnResultMessageAction.AuthAndCapture).ToString();

            InReq.AmountTrxn = requestParameter.AmountTrxn;
            // Appends the current UTC file time to the order id, for example
            // "ORD7_133512345678901234". A retry of the same order therefore gets a new id.
            InReq.OrderId = $"{requestParameter.OrderId}_{DateTime.Now.ToFileTimeUtc()}";


            // The return URL joins the portal service URL setting with the Benefit/BenefitSuccess
            // path. It passes the stored ResourceKey and IV values, as kept in the database rather
            // than decrypted, as the s and v query parameters.
            InReq.ResponseUrl = SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.PortalServiceURL) + "Benefit/BenefitSuccess?s=" + benefitAccCred.ResourceKey + "&v=" + benefitAccCred.IV;


            InReq.MerchantReference = requestParameter.MerchantReference;
            InReq.CardAcceptorIDcode = requestParameter.MerchantId;
            InReq.CardAcceptorTerminalID = requestParameter.TerminalId;



            // The converted request is treated as a BenefitPayReq so the client's ExtraInfo can be
            // placed in its udf4 field before sending.
            var extReq = adapt.ConvertToExternalRequest(InReq, dstHost.MessageFormat);

            (extReq as Common.Message.IntegrationMessages.Benefit.BenefitPayReq).udf4 = requestParameter.ExtraInfo;


            Common.Message.IntegrationMessages.Benefit.BenefitPayRes outRes = (Common.Message.IntegrationMessages.Benefit.BenefitPayRes)dstHost.SendMessage(extReq, benefitConf);
            // Copies the host's raw request and response text into this operation's
            // ExternalRequest and ExternalResponse, for use by the base.
            FillListExceptionDetailsFromAdapterAndHostCommunicator(dstHost, adapt);

            // Only a status of "1" leads to the merchant lookup and limit check. A failed check
            // throws, so no status fields are copied for that request.
            if (outRes.GetStatus() == "1")
            {
                var merchant = MerchantDBHelper.GetMerchantByMerchantId(Convert.ToDecimal(requestParameter.MerchantId));
                if (merchant == null)
                    throw new SOLRANEXBusinessException(MwServerConstants.InvalidMerchant);

                ShadowBalanceCheckLimit(requestParameter, merchant);
            }
            #endregion

            #region postback the result back to cube word press side
            responseParameter.Status = outRes.status;
            responseParameter.Error = outRes.error;
            responseParameter.ErrorText = outRes.errorText;
            responseParameter.Result = outRes.result;
            responseParameter.Exception = outRes.Exception;

            #endregion
            // Success is set whenever the host call returns without an exception, whatever status
            // the host reported. The payment outcome is carried in Status, Error and Result.
            responseParameter.Success = true;

        }

        /// <summary>
        /// Takes each raw text from the host only if it is non-blank and the operation's own value
        /// is still blank. A value that is already set is never overwritten.
        /// </summary>
        private void FillListExceptionDetailsFromAdapterAndHostCommunicator(HostsCommunicatorWithVariables dstHost, MessagesAdapter adapt)
        {
            if (!string.IsNullOrWhiteSpace(dstHost.ExternalRequest) && (string.IsNullOrWhiteSpace(ExternalRequest)))
            {
                ExternalRequest = dstHost.ExternalRequest;//fill host communator part
            }
            if (!string.IsNullOrWhiteSpace(dstHost.ExternalResponse) && (string.IsNullOrWhiteSpace(ExternalResponse)))
            {
                ExternalResponse = dstHost.ExternalResponse;//fill host communator part
            }
        }


        /// <summary>
        /// Asks the shadow-balance validator whether this amount fits within the merchant's limits,
        /// and throws if it does not.
        /// </summary>
        private void ShadowBalanceCheckLimit(
               PayByBenefitReq requestParameter, Merchant merchant)
        {

            #region ShadowBalance transaction check maxLimitCeiling
            // The currency code string is read as an integer both for the decimal-fraction lookup
            // and for CurrencyId.
            var currencyFraction = CurrencyManagement.GetDecimalFraction(Convert.ToInt32(requestParameter.Currency));

            var vsbInstance = new Framework.Core.ValidateShadowBalance();

            // The amount is converted with AmountConverter.ConvertToPiaster using that currency's
            // decimal fraction, and is sent as a string.
            var resValidateShadowBalanceRes = vsbInstance.ShadowBalanceCheckLimit(new Common.Message.BalanceManagement.ValidateShadowBalanceReq
            {
                CurrentMerchant = merchant,
                TxnAmount = AmountConverter.ConvertToPiaster(Convert.ToDecimal(requestParameter.AmountTrxn), currencyFraction).ToString(),
                TerminalId = requestParameter.TerminalId,
                TxnTypeId = 40,
                CurrencyId = Convert.ToInt32(requestParameter.Currency)
            }, false, false);

            // A failed check throws the localized ExceedingMaxAllowedLimit message. The
            // validator's own ErrorMessage is kept as the inner exception.
            if (!resValidateShadowBalanceRes.Success)
            {
                throw new SOLRANEXBusinessException(GetErrorMessage(ErrorMessagesEnum.ExceedingMaxAllowedLimit),
                    new SOLRANEXBusinessException(resValidateShadowBalanceRes.ErrorMessage));
            }
            #endregion
        }
    }



    /// <summary>
    /// Fixes the local invoice lookup to GetLocalInvoiceReq and GetLocalInvoiceRes.
    /// </summary>
    public class GetLocalInvoiceService : GetLocalInvoiceService<Common.Message.CubeMessages.PayLink.GetLocalInvoiceReq, Common.Message.CubeMessages.PayLink.GetLocalInvoiceRes>
    {

    }

    /// <summary>
    /// Fetches one local invoice from the invoice cloud service and returns it along with the
    /// merchant's display details.
    /// </summary>
    public class GetLocalInvoiceService<T, R> : PayLinkOperationBase<T, R>
          where T : GetLocalInvoiceReq, new()
          where R : GetLocalInvoiceRes, new()
    {

        /// <summary>
        /// Runs against the merchant already resolved on the base (requestMerchant). Only
        /// invoice-cloud merchants are accepted.
        /// </summary>
        protected override void CallINVCHost(T requestParameter, R responseParameter)
        {
            if (!requestMerchant.IsInvoiceCloud)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.MerchantNotInvoice);
            }

            var fetchInvoiceReq = new Common.Message.IntegrationMessages.Invoice.FetchInvoiceExReq
            {
                MerchantId = requestParameter.MerchantId,
                TerminalId = requestParameter.TerminalId,
                BillerId = requestParameter.BillerId,
                InvoiceNumber = requestParameter.InvoiceId.ToString(),
                IsLocalInvoice = true
            };
            // The outgoing request and the reply are serialized to JSON into ExternalRequest and
            // ExternalResponse, so the exchange is kept alongside the operation.
            ExternalRequest = Newtonsoft.Json.JsonConvert.SerializeObject(fetchInvoiceReq);

            var fetchInvoiceRes = InvoiceCloudCommunicator.Instance.SendRequest<Common.Message.IntegrationMessages.Invoice.FetchInvoiceExRes>(fetchInvoiceReq, InvoiceCloudCommunicatorServices.FetchLocalInvoice, this.RequestLanguage, true);
            // A null reply is a connection failure and a system error. A reply with Success false
            // is a business error carrying the service's message.
            if (fetchInvoiceRes == null) throw new SOLRANEXSystemException("Invoice Cloud Connection Error");
            ExternalResponse = Newtonsoft.Json.JsonConvert.SerializeObject(fetchInvoiceRes);

            if (!fetchInvoiceRes.Success)
            {
                throw new SOLRANEXBusinessException(fetchInvoiceRes.Message);
            }

            // Merchant and account fields are filled before the invoice-list check, so they are
            // already set on the response even when the lookup then fails with "Invoice Not
            // Found".
            responseParameter.Address = requestMerchant.Address1;
            responseParameter.MerchantName = requestMerchant.MerchantName;
            responseParameter.MerchantId = requestMerchant.MerchantId.ToString();
            responseParameter.TerminalId = requestParameter.TerminalId;
            responseParameter.AccountName = fetchInvoiceRes.AccountName;
            responseParameter.AccountReference = fetchInvoiceRes.Reference1;
            responseParameter.AccountEmail = fetchInvoiceRes.AccountEmail;
            responseParameter.AccountMobileNumber = fetchInvoiceRes.AccountMobileNumber;

            if (fetchInvoiceRes.Invoices == null || !fetchInvoiceRes.Invoices.Any())
            {
                throw new SOLRANEXBusinessException("Invoice Not Found");
            }

            // Only the first invoice in the list is used; any others are ignored.
            var invoice = fetchInvoiceRes.Invoices[0];
            responseParameter.AllowPartialPayment = invoice.AllowPartialPayment;
            responseParameter.Amount = invoice.Amount;
            responseParameter.IssueDate = invoice.IssueDate;
            responseParameter.Currency = invoice.Currency;
            responseParameter.CurrencyCode = (int)invoice.CurrencyCode;
            responseParameter.DueDate = invoice.DueDate;
            responseParameter.InvoiceNo = invoice.InvoiceNo;
            responseParameter.IsPaid = invoice.IsPaid;

            if (requestMerchant.Logo != null)
            {
                // The logo bytes are always returned as a base64 data URI labelled image/gif,
                // whatever format the bytes hold.
                responseParameter.MerchantLogo = $"data:image/gif;base64,{Convert.ToBase64String(requestMerchant.Logo)}";
            }

            responseParameter.Success = true;
        }

        /// <summary>
        /// InvoiceId is the only request field this operation puts into the secure-hash data.
        /// </summary>
        protected override Dictionary<string, string> GetSecureHashData(T requestParameter)
        {
            var secureHashdata = new Dictionary<string, string>();
            secureHashdata.Add("InvoiceId", requestParameter.InvoiceId.ToString());
            return secureHashdata;
        }
    }


    /// <summary>
    /// Fixes the merchant cash OTP operation to GenerateMerchantCashOTPServiceReq and
    /// GenerateMerchantCashOTPServiceRes.
    /// </summary>
    public class GenerateMerchantCashOTPService : GenerateMerchantCashOTPService<Common.Message.CubeMessages.PayLink.GenerateMerchantCashOTPServiceReq, Common.Message.CubeMessages.PayLink.GenerateMerchantCashOTPServiceRes>
    {

    }

    /// <summary>
    /// Asks the invoice cloud service to send a cash OTP for an amount to an invoice-cloud
    /// merchant, by SMS or by email.
    /// </summary>
    public class GenerateMerchantCashOTPService<T, R> : PayLinkOperationBase<T, R>
          where T : GenerateMerchantCashOTPServiceReq, new()
          where R : GenerateMerchantCashOTPServiceRes, new()
    {
        protected override void CallINVCHost(T requestParameter, R responseParameter)
        {

            if (!requestMerchant.IsInvoiceCloud)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.MerchantNotInvoice);
            }
            // None is rejected on its own. The check after it rejects any value outside the
            // numeric range MobileNo to Email, including values that are not defined in the enum.
            if (requestParameter.OtpType == OtpType.None)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.InvalidOtpType);
            }
            if ((int)requestParameter.OtpType < (int)OtpType.MobileNo || (int)requestParameter.OtpType > (int)OtpType.Email)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.InvalidOtpType);
            }

           
            // Only the merchant id and amount are sent. The OTP type chooses which service
            // endpoint is called and is not part of the message.
            var generateOTPReq = new Common.Message.IntegrationMessages.Invoice.GenerateMerchantCashOTPExReq
            {
                MerchantId = Convert.ToInt64(requestParameter.MerchantId),
                Amount = requestParameter.Amount
            };
            ExternalRequest = Newtonsoft.Json.JsonConvert.SerializeObject(generateOTPReq);



            Common.Message.IntegrationMessages.Invoice.GenerateMerchantCashOTPExRes generateOTPres;

            // MobileNo uses the GenerateMerchantCashMWOTP service. Every other type that passed
            // the range check uses the mail variant.
            if (requestParameter.OtpType == OtpType.MobileNo)
            {
                generateOTPres = InvoiceCloudCommunicator.Instance.SendRequest<Common.Message.IntegrationMessages.Invoice.GenerateMerchantCashOTPExRes>(generateOTPReq, InvoiceCloudCommunicatorServices.GenerateMerchantCashMWOTP, this.RequestLanguage, true);
            }
            else
            {
                generateOTPres = InvoiceCloudCommunicator.Instance.SendRequest<Common.Message.IntegrationMessages.Invoice.GenerateMerchantCashOTPExRes>(generateOTPReq, InvoiceCloudCommunicatorServices.GenerateMerchantCashMWOTPMail, this.RequestLanguage, true);
            }


            // A null reply is a system connection error, and a reply with Success false is a
            // business error. The response is given only a Success flag.
            if (generateOTPres == null) throw new SOLRANEXSystemException(MwServerConstants.ServerConnectionError);

            ExternalResponse =Newtonsoft.Json.JsonConvert.SerializeObject(generateOTPres);

            if (!generateOTPres.Success)
            {
                throw new SOLRANEXBusinessException(generateOTPres.Message);
            }

            responseParameter.Success = true;
        }
    }



    /// <summary>
    /// Fixes the currency listing to GetCurrenciesReq and GetCurrenciesRes.
    /// </summary>
    public class GetCurrenciesService : GetCurrenciesService<Common.Message.CubeMessages.PayLink.GetCurrenciesReq, Common.Message.CubeMessages.PayLink.GetCurrenciesRes>
    {

    }

    /// <summary>
    /// Returns every currency from the database. This is a CubeOperationBase operation, so it does
    /// not use the pay-link merchant resolution.
    /// </summary>
    public class GetCurrenciesService<T, R> : CubeOperationBase<T, R>
         where T : GetCurrenciesReq, new()
         where R : GetCurrenciesRes, new()
    {
        protected override void Execute(T requestParameter, R responseParameter)
        {
            responseParameter.CurrencyList = CurrencyDBHelper.GetAllCurrencies();
            responseParameter.Success = true;

        }
    }

    /// <summary>
    /// Fixes the last-push-order lookup to LastPushOrderReq and LastPushOrderRes.
    /// </summary>
    public class LastPushOrderService : LastPushOrderService<Common.Message.CubeMessages.PayLink.LastPushOrderReq, Common.Message.CubeMessages.PayLink.LastPushOrderRes>
    {

    }

    /// <summary>
    /// Returns the most recent push-payment order for the calling merchant and terminal.
    /// </summary>
    public class LastPushOrderService<T, R> : PayLinkOperationBase<T, R>
          where T : LastPushOrderReq, new()
          where R : LastPushOrderRes, new()
    {
        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            // The lookup is keyed by the merchant's MerchantRefId, the terminal's NodeId and the
            // current local time.
            var pushPaymentOrder = PushPaymentOrderDBHelper.GetLastPushOrder(requestMerchant.MerchantRefId, requestTerminal.NodeId, DateTime.Now);
            if (pushPaymentOrder == null)
            {
                // Having no order is a business error with the localized NoAvailableOrder message.
                throw new SOLRANEXBusinessException(GetErrorMessage(ErrorMessagesEnum.NoAvailableOrder));
            }

            //Try to get the Original Txn ref from TxnLog
            if (pushPaymentOrder.OriginalTxnId > 0)
            {
                // The original transaction is optional. If it is not found, OriginalTxnRef is
                // simply left unset.
                var origTxn = TransactionDBHelper.GetTransaction(pushPaymentOrder.OriginalTxnId.Value);

                if (origTxn != null)
                {
                    // The "0" format writes the RRN as a whole number with no decimal places; a
                    // value of 123456.0 becomes "123456".
                    responseParameter.OriginalTxnRef = origTxn.RRN?.ToString("0");
                }
            }
            responseParameter.OrderId = pushPaymentOrder.Id;
            responseParameter.AmountTrxn = pushPaymentOrder.Amount;
            responseParameter.Currency = pushPaymentOrder.Currency;
            responseParameter.MerchantReference = pushPaymentOrder.MerchantReference;
            responseParameter.TxnType = pushPaymentOrder.TxnType;
            responseParameter.MobileNumber = pushPaymentOrder.MobileNumber;
            responseParameter.Email = pushPaymentOrder.Email;
            responseParameter.Success = true;

        }
    }

    /// <summary>
    /// Fixes the cash payment operation to PayByCashReq and PayByCashRes.
    /// </summary>
    public class PayByCashService : PayByCashService<Common.Message.CubeMessages.PayLink.PayByCashReq, Common.Message.CubeMessages.PayLink.PayByCashRes>
    {

    }

    /// <summary>
    /// Records a cash payment for the calling merchant and terminal. No external host is involved,
    /// and the new transaction log id is returned as the system reference.
    /// </summary>
    public class PayByCashService<T, R> : PayLinkOperationBase<T, R>
         where T : PayByCashReq, new()
         where R : PayByCashRes, new()
    {
        protected override bool CheckSystemMode => true;
        /// <summary>
        /// Rejects a zero or negative amount.
        /// </summary>
        protected override void ValidateRequest(T requestParameter)
        {
            if (!(requestParameter.AmountTrxn > 0))
                throw new SOLRANEXSystemException(MwServerConstants.InvalidRequest);
        }
        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {

            // A missing or non-positive currency code is replaced by the default web-terminal
            // currency code before storing.
            if (!(requestParameter.CurrencyCodeTrxn > 0))
            {
                requestParameter.CurrencyCodeTrxn = Convert.ToInt32(MwServerConstants.DefaultWebTerminalCurrencyCode);
            }

            // The "N" format gives 32 hex digits without hyphens.
            string Uid = Guid.NewGuid().ToString("N");

            // The new id is stored on the base TransactionLogId and then returned to the client as
            // SystemReference.
            TransactionLogId = StoreCashTransaction(requestParameter.AmountTrxn, requestMerchant, requestTerminal, Uid, requestParameter.MobileNo, null, null, null, null,
                requestParameter.email, null, TransactionTypeLookup.Cash, requestParameter.MerchantReference, requestParameter.CurrencyCodeTrxn);

            #region postback the result back to cube word press side
            responseParameter.MerchantReference = requestParameter.MerchantReference;
            responseParameter.SystemReference = TransactionLogId;

            #endregion
            responseParameter.Success = true;
            // The fixed "Approved" text is returned whenever the cash transaction was stored
            // without an exception.
            responseParameter.Message = "Approved";
        }
    }

    /// <summary>
    /// Fixes the push order status operation to PushOrderStatusReq and PushOrderStatusRes.
    /// </summary>
    public class PushOrderStatusService : PushOrderStatusService<Common.Message.CubeMessages.PayLink.PushOrderStatusReq, Common.Message.CubeMessages.PayLink.PushOrderStatusRes>
    {

    }
}
