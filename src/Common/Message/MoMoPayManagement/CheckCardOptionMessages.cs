/*
 * Card-option check: an empty PayLink request answered by the IsCardEnabled flag.
 */
using Common.Message.CubeMessages.PayLink;

namespace Common.Message.MoMoPayManagement
{
    public class CheckCardOptionReq : PayLinkRequestBase
    {
    }

    public class CheckCardOptionRes : PayLinkResponseBase
    {
        public bool IsCardEnabled { get; set; }
    }
}
