/*
 * Sends a mobile-payment OTP by overriding CallINVCHost, the host-call step of
 * PayLinkOperationBase, instead of ExecuteInternal. The PayLink request is copied field by field
 * into an external invoice request and sent through the InvoiceCloudCommunicator singleton. Both
 * the outgoing and incoming payloads are kept as JSON in ExternalRequest and ExternalResponse. The
 * host's outcome is passed straight through to the response.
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
using System.Runtime.Serialization.Formatters.Binary;

namespace SOLRANEX.PayLinkManagement
{
    public class SendMobilePayOTP<T, R> : PayLinkOperationBase<T, R>
        where T : Common.Message.CubeMessages.PayLink.SendMobilePayOTPReq, new()
        where R : Common.Message.CubeMessages.PayLink.SendMobilePayOTPRes, new()
    {
        protected override void CallINVCHost(T requestParameter, R responseParameter)
        {
            var req = new Common.Message.IntegrationMessages.Invoice.SendMobilePayOTPExternalReq()
            {
                Amount = requestParameter.Amount,
                Currency = requestParameter.Currency,
                MerchantName = requestParameter.MerchantName,
                MobileNumber = requestParameter.MobileNumber,
                POID = requestParameter.POID
            };

            // The request is serialized before sending, so the outgoing payload is recorded even
            // if the call then throws.
            ExternalRequest = JsonConvert.SerializeObject(req);
          

            var response = InvoiceCloudCommunicator.Instance.SendRequest<Common.Message.IntegrationMessages.Invoice.SendMobilePayOTPExternalRes>(
            req, InvoiceCloudCommunicatorServices.SendMobilePayOTP, RequestLanguage, false);

            if (response == null)
            {
                // A null reply is treated as a connection failure. ExternalResponse stays unset on
                // this path.
                throw new SOLRANEXSystemException(MwServerConstants.ServerConnectionError);
            }
            ExternalResponse = JsonConvert.SerializeObject(response);

            // Success and Message are copied unchanged from the host. The host's Id is returned as
            // NotificationId.
            responseParameter.Success = response.Success;
            responseParameter.Message = response.Message;
            responseParameter.NotificationId = response.Id;
        }
    }
}
