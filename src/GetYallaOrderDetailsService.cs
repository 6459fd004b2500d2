/*
 * Looks up an order by its Yalla code at the invoice cloud host and enriches the reply with local
 * merchant, terminal and bank data. ValidateRequest collects every missing field and then throws
 * one combined error. BeforeExecute does not call the base version; it logs, authenticates and
 * reads the system mode on its own. On a successful reply, the merchant and terminal named by the
 * host are loaded from the database and bankId is set from the merchant. The response then mixes
 * host fields with local flags such as 3-D Secure, pay on delivery and a YallaPay switch that
 * needs three sources to agree.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message;
using Common.Message.CubeMessages.PayLink;
using Common.Message.IntegrationMessages.Invoice;
using Framework.Core;
using Framework.Manager;
using Newtonsoft.Json;
using SOLRANEX.DBHelper;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SOLRANEX.PayLinkManagement
{
    public class GetYallaOrderDetailsService : GetYallaOrderDetailsService<OrderDetailsInqReq, OrderDetailsInqRes>
    {
    }

    public class GetYallaOrderDetailsService<T, R> : PayLinkOperationBase<T, R> where T : OrderDetailsInqReq, new() where R : OrderDetailsInqRes, new()
    {
        protected override void ValidateRequest(T requestParameter)
        {
            // A null request throws before any field is examined, because the checks below read
            // its properties.
            if (requestParameter == null)
            {
                throw new SOLRANEXSystemException(MwServerConstants.InvalidRequest);
            }

            // Each missing field only adds an entry here, so one call can report several fields
            // together.
            if (String.IsNullOrWhiteSpace(requestParameter.DateTimeLocalTrxn))
            {
                errors.Add(MwServerConstants.DateTimeLocalTrxn);
            }

            if (String.IsNullOrWhiteSpace(requestParameter.YallaCode))
            {
                errors.Add(InvoiceCloudCommunicatorErrorsConstants.InvalidFetchOrderDetailsPoid);
            }

            // Errors are joined with commas: entries A and B build ",A,B", and trimming the commas
            // leaves "A,B" for the required-fields message.
            if (errors.Any())
            {
                StringBuilder rf = new StringBuilder();
                foreach (string error in errors)
                {
                    rf.Append("," + error);
                }

                throw new SOLRANEXSystemException(string.Format(MwServerConstants.RequestFieldsRequiredError, rf.ToString().Trim(',')));
            }
        }

        /// <summary>
        /// The steps run in this order: the request is captured for logging if LogRequest is set,
        /// authentication is skipped only when AllowAnonymous is true, and then the system mode is
        /// read.
        /// </summary>
        protected override void BeforeExecute(T requestParameter, R responseParameter)
        {
            if (LogRequest)
            {
                FillInternalRequest(requestParameter);
            }

            if (!AllowAnonymous)
            {
                CheckRequestAuth(requestParameter);
            }

            GetSystemMode();
        }

        /// <summary>
        /// Unlike the confirm and pay services, this call does not check the terminal type or
        /// validate the terminal against the merchant.
        /// </summary>
        protected override void CallINVCHost(T requestParameter, R responseParameter)
        {
            var req = new OrderDetailsInqExternalReq()
            {
                VisitorDomain = requestParameter.VisitorDomain,
                PaymentMethodFromLightBox = requestParameter.PaymentMethodFromLightBox,
                YallaCode = requestParameter.YallaCode
            };

            ExternalRequest = JsonConvert.SerializeObject(req);
            var res = InvoiceCloudCommunicator.Instance.SendRequest<OrderDetailsInqExternalRes>(req, Common.Constants.InvoiceCloudCommunicatorServices.OrderDetailsInquriy, RequestLanguage, false);

            // A missing reply is a connection error; ExternalResponse is only written once a reply
            // exists.
            if (res == null) throw new SOLRANEXSystemException(MwServerConstants.ServerConnectionError);

            ExternalResponse = JsonConvert.SerializeObject(res);

            responseParameter.Success = res.Success;
            responseParameter.Message = res.Message;

            // When the host reports failure, only Success and Message are filled and no local
            // lookups are made.
            if (responseParameter.Success)
            {
                // The merchant and terminal come from the ids in the host reply, not from the
                // requesting merchant or terminal.
                var orderMerchant = MerchantDBHelper.GetMerchantByMerchantId(Convert.ToDecimal(res.MerchantId), false);
                var orderTerminal = TerminalDBHelper.GetTerminalByTerminalId(Convert.ToDecimal(res.TerminalId));
                // bankId is set here so the bank-specific configuration read further down uses the
                // order merchant's bank.
                bankId = orderMerchant.BankId;


                responseParameter.OrderStatus = res.OrderStatus;
                responseParameter.Id = res.Id;
                responseParameter.Amount = res.Amount;
                responseParameter.BillerRefNumber = res.BillerRefNumber;
                responseParameter.CallBackURL = res.CallBackURL;
                responseParameter.Currency = res.Currency;
                responseParameter.IsPaid = res.IsPaid;
                responseParameter.MerchantId = res.MerchantId;
                responseParameter.MerchantName = res.MerchantName;
                // The state name comes from the cached list by the merchant's StateId; it is empty
                // when no state matches.
                responseParameter.MerchantAddress = $"{orderMerchant.Address1} - {CacheManager.Instance.StateList.FirstOrDefault(x => x.Id == orderMerchant.StateId)?.Name}";
                responseParameter.NotificationMethod = res.NotificationMethod;
                responseParameter.NotificationValue = res.NotificationValue;
                responseParameter.PayerName = res.PayerName;
                responseParameter.PaymentMethod = res.PaymentMethod;
                responseParameter.TerminalId = res.TerminalId;
                responseParameter.TerminalPublicKey = res.TerminalPublicKey;
                // The 3-D Secure flag comes from the local merchant record, not from the host
                // reply.
                responseParameter.Is3DS = orderMerchant.Enforce3DSecure;
                responseParameter.MaxNumberOfPayment = res.MaxNumberOfPayment;
                responseParameter.PayerAddress = res.PayerAddress;
                responseParameter.PreferredDate = res.PreferredDate;
                // Pay on delivery is taken from the local terminal record.
                responseParameter.IsPayOnDelivery = orderTerminal.IsPayOnDelivery;
                responseParameter.ExpiryDateTime = res.ExpiryDateTime;
                responseParameter.CreationTime = res.CreationTime;
                responseParameter.Description = res.Description;
                responseParameter.YallaCode = res.YallaCode;
                // This is read per bank, using the bankId set above.
                responseParameter.ForceSendEmailToConsumer = SysConfigurationManager.GetConfParamBool(ConfParameterConstants.ForceSendOrderNotificationToConsumer, bankId);
                // A merchant with no BankId is looked up as bank 0 through GetValueOrDefault.
                var bankConfig = CacheManager.Instance.GetBankConfiguration(orderMerchant.BankId.GetValueOrDefault());
                // YallaPay is true only when the bank configuration, the merchant and the terminal
                // all enable it.
                responseParameter.YallaPay = bankConfig.YallaPay && orderMerchant.YallaPay && orderTerminal.YallaPay;
            }
        }

        /// <summary>
        /// Only the Yalla code, under the key "YallaCode", feeds the secure hash.
        /// </summary>
        protected override Dictionary<string, string> GetSecureHashData(T requestParameter)
        {
            return new Dictionary<string, string>()
            {
                { "YallaCode", requestParameter.YallaCode }
            };
        }
    }
}
