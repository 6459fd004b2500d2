/*
 * Closes the generic FetchOrderDetailsService over the PayLink OrderDetailsInqReq and
 * OrderDetailsInqRes messages and adds no members.
 */
using SOLRANEX.MerchantManagement;

namespace SOLRANEX.PayLinkManagement
{
    public class FetchOrderDetailsService : FetchOrderDetailsService<Common.Message.CubeMessages.PayLink.OrderDetailsInqReq, Common.Message.CubeMessages.PayLink.OrderDetailsInqRes>
    {
    }
}
