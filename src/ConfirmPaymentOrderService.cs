/*
 * Confirms a PayLink payment order with the invoice cloud host. The overrides here are hooks of
 * PayLinkOperationBase that supply the field checks, the host call and the values for the secure
 * hash. The host call accepts only PayLink or PayLink MOTO terminals and may attach a merchant
 * user's email when configured. It keeps the serialized request and reply in ExternalRequest and
 * ExternalResponse, then passes the host's Success and Message straight into the response.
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
using System.Collections.Generic;
using System.Linq;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>
    /// Closed form of the generic service, fixed to the confirm-payment request and response
    /// messages.
    /// </summary>
    public class ConfirmPaymentOrderService : ConfirmPaymentOrderService<ConfirmPaymentOrderReq, ConfirmPaymentOrderRes>
    {
    }

    public class ConfirmPaymentOrderService<T, R> : PayLinkOperationBase<T, R> where T : ConfirmPaymentOrderReq, new() where R : ConfirmPaymentOrderRes, new()
    {
        /// <summary>
        /// Both checks always run and add to the inherited errors list rather than throwing, so a
        /// request missing both fields yields two entries.
        /// </summary>
        protected override void CheckRequiredFields(T requestParameter)
        {
            if (string.IsNullOrWhiteSpace(requestParameter.PaymentRefNumber))
            {
                errors.Add(InvoiceCloudCommunicatorErrorsConstants.InvalidConfirmPaymentReferenceNumber);
            }

            if (string.IsNullOrWhiteSpace(requestParameter.OrderId))
            {
                errors.Add(InvoiceCloudCommunicatorErrorsConstants.InvalidConfirmPaymentOrderId);
            }
        }

        protected override void CallINVCHost(T requestParameter, R responseParameter)
        {
            // Any terminal type other than the two PayLink types is refused with a business
            // exception before anything is sent.
            if (!(requestTerminal.TerminalTypeId == (int)TerminalType.PayLinkMOTO || requestTerminal.TerminalTypeId == (int)TerminalType.PayLink))
            {
                throw new SOLRANEXBusinessException(MwServerConstants.InvalidTerminal);
            }

            var req = new ConfirmPaymentOrderExternalReq()
            {
                OrderId = requestParameter.OrderId,
                BraroNiaTxnSource = requestParameter.BraroNiaTxnSource,
                PaymentRefNumber = requestParameter.PaymentRefNumber
            };

            // When this system flag is off, MerchantEmail is left unset and no user profiles are
            // read.
            var sendOrderNotificationToMerchant = SysConfigurationManager.GetConfParamBool(ConfParameterConstants.SendOrderNotificationToMerchant);

            if (sendOrderNotificationToMerchant)
            {
                var userProfiles = UserProfileDBHelper.GetMerchantUserProfiles(requestMerchant.MerchantRefId);
                // A null or empty profile list also leaves MerchantEmail unset; otherwise only the
                // first profile returned is used.
                if (userProfiles != null && userProfiles.Any())
                {
                    req.MerchantEmail = userProfiles.First().Email;
                }
            }


            // The payload is serialized before sending, so ExternalRequest is already set even if
            // the send throws.
            ExternalRequest = JsonConvert.SerializeObject(req);
            var res = InvoiceCloudCommunicator.Instance.SendRequest<ConfirmPaymentOrderExternalRes>(req, Common.Constants.InvoiceCloudCommunicatorServices.ConfirmPaymentOrder, RequestLanguage, false);
            // A null reply means the host gave no answer and is raised as a connection error.
            if (res == null)
            {
                throw new SOLRANEXSystemException(MwServerConstants.ServerConnectionError);
            }
            // A host-side failure does not throw here: Success false and the host Message are
            // handed back to the caller as they are.
            responseParameter.Success = res.Success;
            responseParameter.Message = res.Message;

            ExternalResponse = JsonConvert.SerializeObject(res);
        }

        /// <summary>
        /// Only the order id, under the MwServerConstants.OrderId key, feeds the secure hash.
        /// </summary>
        protected override Dictionary<string, string> GetSecureHashData(T requestParameter)
        {
            var values = new Dictionary<string, string>();
            values.Add(MwServerConstants.OrderId, requestParameter.OrderId);
            return values;
        }
    }
}
