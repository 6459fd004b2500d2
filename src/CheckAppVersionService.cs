/*
 * Binds the generic CheckAppVersionService base to CheckAppVersionReq and CheckAppVersionRes,
 * adding no members.
 */
using Common.Message.CubeMessages.PayLink;

namespace SOLRANEX.PayLinkManagement
{
    public class CheckAppVersionService : CheckAppVersionService<CheckAppVersionReq, CheckAppVersionRes>
    {
    }
}
