/*
 * Binds the generic ForceUpdatePassword operation to the ForceUpdatePasswordReq and
 * ForceUpdatePasswordRes message types, adding no behaviour of its own.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using Framework.Manager;

namespace SOLRANEX.PayLinkManagement
{
    public class ForceUpdatePasswordService : ForceUpdatePassword<ForceUpdatePasswordReq, ForceUpdatePasswordRes>
    {
    }
}
