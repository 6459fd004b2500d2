/*
 * Binds the generic CheckOnlinePin operation to its concrete request and response types.
 */
namespace SOLRANEX.PayLinkManagement
{
    using Common.Message.CubeMessages.PayLink;

    public class CheckOnlinePinService : CheckOnlinePin<CheckOnlinePinReq, CheckOnlinePinRes> { }
}
