using Common.Constants;
using Common.Message.CubeMessages;
using Framework.Core;
using SOLRANEX.HostsCommunicatorEngine;

namespace SOLRANEX.CubeManagement
{
    /// <summary>Asks the 3-D Secure server whether the card is enrolled and where its cardholder authenticates (ACS URL and PaReq).</summary>
    public class Check3DS : CubeOperationBase<Check3DSReq, Check3DSRes>
    {
        protected override void Execute(Check3DSReq requestParameter, Check3DSRes responseParameter)
        {
            var reply = ThreeDSCommunicator.Instance.SendRequest<Check3DSRes>(requestParameter, ThreeDSServerCommunicatorActions.Check3DS, RequestLanguage);
            responseParameter.TermUrl = reply.TermUrl;
            responseParameter.AcsUrl = reply.AcsUrl;
            responseParameter.PaReq = reply.PaReq;
            responseParameter.MD = reply.MD;
            responseParameter.ErrorMessage = reply.ErrorMessage;
            responseParameter.Success = reply.Success;
        }
    }
}
