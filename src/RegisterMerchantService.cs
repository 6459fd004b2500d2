/*
 * Closes the generic RegisterMerchantService base over the RegisterMerchantReq and
 * RegisterMerchantRes message types, adding no behaviour of its own.
 */
using Common.Message.CubeMessages.PayLink;

namespace SOLRANEX.PayLinkManagement
{
    public class RegisterMerchantService: RegisterMerchantService<RegisterMerchantReq, RegisterMerchantRes>
    {
        /// <summary>
        /// Adds no setup; only the base's parameterless constructor runs.
        /// </summary>
        public RegisterMerchantService(): base()
        {

        }
    }
}
