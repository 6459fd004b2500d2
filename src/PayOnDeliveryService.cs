/*
 * Checks a pay-on-delivery request and forwards it to the invoice cloud host, then maps the host's
 * reply onto the response. These overrides plug into PayLinkOperationBase. CheckRequiredFields
 * records an error when the order id is blank. CallINVCHost copies the order, payer,
 * preferred-date and notification fields into a PayOnDeliveryExternalRequest. It sends that
 * request through the InvoiceCloudCommunicator singleton under the PayOnDeliveryVerifyTempCode
 * service, in the request language. It keeps both payloads as JSON and copies the outcome back.
 */
using Common.Constants;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Common.Message.IntegrationMessages.Invoice;
using Framework.Core;
using Newtonsoft.Json;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.Utilities;

namespace SOLRANEX.PayLinkManagement
{
    public class PayOnDeliveryService : PayOnDeliveryService<PayOnDeliveryRequest, PayOnDeliveryResponse>
    {
    }

    public class PayOnDeliveryService<T, R> : PayLinkOperationBase<T, R> where T : PayOnDeliveryRequest, new() where R : PayOnDeliveryResponse, new()
    {
        protected override bool CheckSystemMode
        {
            get
            {
                return true;
            }
        }

        protected override void CheckRequiredFields(T requestParameter)
        {
            // Only the order id is checked. A blank or whitespace value adds
            // InvalidFetchOrderDetailsPoid to the shared errors list instead of throwing.
            if (string.IsNullOrWhiteSpace(requestParameter.OrderId))
                errors.Add(InvoiceCloudCommunicatorErrorsConstants.InvalidFetchOrderDetailsPoid);
        }

        protected override void CallINVCHost(T requestParameter, R responseParameter)
        {
            var externalRequest = new PayOnDeliveryExternalRequest
            {
                OrderId = requestParameter.OrderId,
                PayerName = requestParameter.PayerName,
                PayerAddress = requestParameter.PayerAddress,
                PreferredDate = requestParameter.PreferredDate,
                NotificationValue = requestParameter.NotificationValue
            };
            // The outgoing payload is stored as a JSON string on the inherited ExternalRequest
            // property before the call, so it is kept even if the call throws.
            ExternalRequest = JsonConvert.SerializeObject(externalRequest);
            PayOnDeliveryExternalResponse response = InvoiceCloudCommunicator.Instance.SendRequest<PayOnDeliveryExternalResponse>(externalRequest, InvoiceCloudCommunicatorServices.PayOnDeliveryVerifyTempCode, RequestLanguage);
            // A null reply is treated as a connection failure and raised as a system exception, so
            // no response field is set.
            if (response == null)
                throw new SOLRANEXSystemException(MwServerConstants.ServerConnectionError);
            ExternalResponse = JsonConvert.SerializeObject(response);
            responseParameter.Success = response.Success;
            responseParameter.Message = response.Message;
            // Success and message are always copied. Id and payer details are copied only when the
            // host reports success, so a failed call leaves them at their defaults.
            if (responseParameter.Success)
            {
                responseParameter.Id = response.Id;
                responseParameter.PayerName = response.PayerName;
                responseParameter.PayerAddress = response.PayerAddress;
            }
        }
    }
}
