/*
 * Closes the generic CheckPaymentMethodService over the PayLink CheckPaymentMethodReq and
 * CheckPaymentMethodRes messages and adds no members.
 */
using SOLRANEX.MerchantManagement;

namespace SOLRANEX.PayLinkManagement
{
    public class CheckPaymentMethodService : CheckPaymentMethodService<Common.Message.CubeMessages.PayLink.CheckPaymentMethodReq, Common.Message.CubeMessages.PayLink.CheckPaymentMethodRes>
    {
    }
}
