/*
 * Fixes the generic login operation to the LoginReq and LoginRes message types.
 */
using Common.Message.CubeMessages.PayLink;

namespace SOLRANEX.PayLinkManagement
{
    public class LoginService : LoginService<LoginReq, LoginRes>
    {
    }
}
