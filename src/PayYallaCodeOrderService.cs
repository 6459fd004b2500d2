/*
 * Pays an order identified by its Yalla code. It first confirms the payment with the invoice cloud
 * host and then records a local cash transaction. The host call checks the terminal against the
 * merchant, which also sets bankId. It sends the same confirm-payment message as the plain confirm
 * service, with the payment method as the transaction source. An unsuccessful reply throws, so a
 * local transaction is stored only after the host confirms. The stored transaction's log id is
 * returned as TransNumber.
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

namespace SOLRANEX.PayLinkManagement
{
    public class PayYallaCodeOrderService : PayYallaCodeOrderService<PayYallaCodeOrderReq, PayYallaCodeOrderRes>
    {
    }

    public class PayYallaCodeOrderService<T, R> : PayLinkOperationBase<T, R> where T : PayYallaCodeOrderReq, new() where R : PayYallaCodeOrderRes, new()
    {
        /// <summary>
        /// Both checks run and add to the inherited errors list; OrderId and Amount are not checked
        /// here.
        /// </summary>
        protected override void CheckRequiredFields(T requestParameter)
        {
            if (string.IsNullOrWhiteSpace(requestParameter.PaymentRefNumber))
            {
                errors.Add(InvoiceCloudCommunicatorErrorsConstants.InvalidConfirmPaymentReferenceNumber);
            }

            if (string.IsNullOrWhiteSpace(requestParameter.YallaCode))
            {
                errors.Add(InvoiceCloudCommunicatorErrorsConstants.InvalidConfirmPaymentOrderYallaCode);
            }
        }

        protected override void CallINVCHost(T requestParameter, R responseParameter)
        {
            // This call runs before anything is sent and fills bankId through its out parameter.
            ValidateTerminalWithMerchant(requestParameter, out bankId);

            var req = new ConfirmPaymentOrderExternalReq()
            {
                OrderId = requestParameter.OrderId,
                PaymentRefNumber = requestParameter.PaymentRefNumber,
                BraroNiaTxnSource = requestParameter.PaymentMethod.ToString()
            };

            var sendOrderNotificationToMerchant = SysConfigurationManager.GetConfParamBool(ConfParameterConstants.SendOrderNotificationToMerchant);

            // As in the confirm service, the email of the first merchant user profile is attached
            // only when this flag is on and profiles exist.
            if (sendOrderNotificationToMerchant)
            {
                var userProfiles = UserProfileDBHelper.GetMerchantUserProfiles(requestMerchant.MerchantRefId);
                if (userProfiles != null && userProfiles.Any())
                {
                    req.MerchantEmail = userProfiles.First().Email;
                }
            }


            // The payload is serialized before sending, so ExternalRequest is set even if the send
            // throws.
            ExternalRequest = JsonConvert.SerializeObject(req);
            var res = InvoiceCloudCommunicator.Instance.SendRequest<ConfirmPaymentOrderExternalRes>(req, Common.Constants.InvoiceCloudCommunicatorServices.ConfirmPaymentOrder, RequestLanguage, false);
            if (res == null) throw new SOLRANEXSystemException(MwServerConstants.ServerConnectionError);
            ExternalResponse = JsonConvert.SerializeObject(res);

            // A failed confirmation throws with the host's message, so no cash transaction is
            // stored for it.
            if (!res.Success) throw new SOLRANEXSystemException(res.Message);

            // The decimal fraction comes from the currency code in the bank's default-currency
            // parameter, which requires the merchant to have a BankId.
            var decimalFraction = CurrencyManagement.GetDecimalFraction(Convert.ToInt32(SysConfigurationManager.GetDefaultCurrency(requestMerchant.BankId.Value).ParamValue));
            // plainAmount is the request amount converted with that decimal fraction and is what
            // gets stored.
            var plainAmount = AmountConverter.ConvertToPiaster(requestParameter.Amount, decimalFraction);

            // Each call stores a fresh GUID reference with the caller's mobile, Yalla code, order
            // id, email and payment reference, as an XProcess transaction with the successful
            // response code.
            TransactionLogId = StoreCashTransaction(plainAmount, requestMerchant, requestTerminal, Guid.NewGuid().ToString(), requestParameter.MobileNumber, null, requestParameter.YallaCode, null, requestParameter.OrderId, requestParameter.Email, requestParameter.PaymentRefNumber, TransactionTypeLookup.XProcess, null, (int)ResponseCode.SUCCESSFUL_TRANSACTION);
            // The log id returned by the store is sent back to the caller as the transaction
            // number.
            responseParameter.TransNumber = TransactionLogId.ToString();

            responseParameter.Success = true;
        }

        /// <summary>
        /// The secure hash covers four values: amount, Yalla code, order id and payment reference.
        /// </summary>
        protected override Dictionary<string, string> GetSecureHashData(T requestParameter)
        {
            var values = new Dictionary<string, string>();
            values.Add("Amount", requestParameter.Amount.ToString());
            values.Add("YallaCode", requestParameter.YallaCode);
            values.Add("OrderId", requestParameter.OrderId);
            values.Add("PaymentRefNumber", requestParameter.PaymentRefNumber);
            return values;
        }
    }
}
