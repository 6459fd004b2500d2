/*
 * Closes the generic GetStaticQR operation over the PayLink GetStaticQRReq and GetStaticQRRes
 * messages and adds no members.
 */
using SOLRANEX.MerchantManagement;

namespace SOLRANEX.PayLinkManagement
{
    public class GetStaticQRService : GetStaticQR<Common.Message.CubeMessages.PayLink.GetStaticQRReq, Common.Message.CubeMessages.PayLink.GetStaticQRRes>
    {
    }
}
