/*
 * Sends the 3-D Secure processing request to the 3DS server through the ThreeDSCommunicator
 * singleton, then copies the authentication results into the operation's response.
 */
using Common.Constants;
using Common.Exceptions;
using Common.Message.CubeMessages;
using Framework.Core;
using Framework.Definitions;
using SOLRANEX.HostsCommunicatorEngine;

namespace SOLRANEX.CubeManagement
{
    /// <summary>Has the 3-D Secure server check the PaRes the cardholder's bank (ACS) returned.</summary>
    public class Process3DS : CubeOperationBase<Process3DSReq, Process3DSRes>
    {
        protected override void Execute(Process3DSReq requestParameter, Process3DSRes responseParameter)
        {
            var reply = ThreeDSCommunicator.Instance.SendRequest<Process3DSRes>(requestParameter, ThreeDSServerCommunicatorActions.Process3DS, RequestLanguage);
            // Any reply that is not a success throws SOLRANEXSystemException with the server's
            // error message. The fields below are therefore copied only from successful replies.
            if (reply.Success != SuccessEnum.Success)
            {
                throw new SOLRANEXSystemException(reply.ErrorMessage);
            }
            responseParameter.AcsEci = reply.AcsEci;
            responseParameter.AuthenticationToken = reply.AuthenticationToken;
            responseParameter.Xid = reply.Xid;
            responseParameter.VeResEnrolled = reply.VeResEnrolled;
            responseParameter.Status = reply.Status;
            // Success is set here instead of being copied, and only after all result fields are
            // filled.
            responseParameter.Success = SuccessEnum.Success;
        }
    }
}
