/*
 * Closes the generic ForgotPasswordService over ForgotPasswordReq and ForgotPasswordRes without
 * adding any members.
 */
using Common.Constants;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using Framework.Manager;
using Newtonsoft.Json;
using SOLRANEX.HostsCommunicatorEngine;

namespace SOLRANEX.PayLinkManagement
{
    public class ForgotPasswordService : ForgotPasswordService<ForgotPasswordReq, ForgotPasswordRes>
    {
    }
}
