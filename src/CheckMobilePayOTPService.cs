/*
 * Forwards a mobile-pay OTP check to the invoice cloud host and returns the host's verdict. The
 * non-generic class fixes the request and response types. The generic class overrides CallINVCHost
 * to build the external request from the notification id, mobile number, OTP and POID, send it,
 * and keep the serialized request and response in ExternalRequest and ExternalResponse.
 */
namespace SOLRANEX.PayLinkManagement
{
    using Common.Message.CubeMessages.PayLink;
    using Common.Message.IntegrationMessages.Invoice;
    using Common.Constants;
    using Common.Exceptions;
    using HostsCommunicatorEngine;
    using Framework.Core;
    using Newtonsoft.Json;

    /// <summary>
    /// Check Mobile Pay OTP Service
    /// </summary>
    public class CheckMobilePayOTPService : CheckMobilePayOTP<CheckMobilePayOTPReq, CheckMobilePayOTPRes> { }

    /// <summary>
    /// Check Mobile Pay OTP Service
    /// </summary>
    public class CheckMobilePayOTP<T, R> : PayLinkOperationBase<T, R>
       where T : CheckMobilePayOTPReq, new()
       where R : CheckMobilePayOTPRes, new()
    {

        protected override void CallINVCHost(T requestParameter, R responseParameter)
        {
            CheckMobilePayOTPExternalReq checkMobilePayOTPExternalReq = new CheckMobilePayOTPExternalReq()
            {
                Id = requestParameter.NotificationId,
                MobileNumber = requestParameter.MobileNumber,
                OTP = requestParameter.OTP,
                POID = requestParameter.POID
            };

            // The payload is serialized before sending, so the outgoing request is recorded even
            // when the host call fails.
            this.ExternalRequest = JsonConvert.SerializeObject(checkMobilePayOTPExternalReq);

            CheckMobilePayOTPExternalRes checkMobilePayOTPExternalRes = InvoiceCloudCommunicator.Instance.SendRequest<CheckMobilePayOTPExternalRes>
                (checkMobilePayOTPExternalReq, InvoiceCloudCommunicatorServices.CheckMobilePayOTP, RequestLanguage, false);

            // A null reply counts as a connection failure and is raised as a system exception
            // rather than returned as a failed result.
            if (checkMobilePayOTPExternalRes == null)
            {
                throw new SOLRANEXSystemException(MwServerConstants.ServerConnectionError);
            }

            this.ExternalResponse = JsonConvert.SerializeObject(checkMobilePayOTPExternalRes);

            // Success and Message come straight from the host; this method never sets Success to
            // true on its own.
            responseParameter.Success = checkMobilePayOTPExternalRes.Success;
            responseParameter.Message = checkMobilePayOTPExternalRes.Message;
        }
    }
}
