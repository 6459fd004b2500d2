/*
 * Closes the generic SendMobilePayOTP operation over the PayLink SendMobilePayOTPReq and
 * SendMobilePayOTPRes messages and adds no members.
 */
using SOLRANEX.MerchantManagement;

namespace SOLRANEX.PayLinkManagement
{
    public class SendMobilePayOTPService : SendMobilePayOTP<Common.Message.CubeMessages.PayLink.SendMobilePayOTPReq, Common.Message.CubeMessages.PayLink.SendMobilePayOTPRes>
    {
    }
}
