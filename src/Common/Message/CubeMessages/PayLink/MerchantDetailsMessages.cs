/*
 * MerchantDetailsReq returns the merchant's name, mobile number and category code. UpdateTokenReq
 * replaces the push token. Neither request carries anything beyond PayLinkRequestBase except the
 * token, and UpdateTokenRes holds only base fields.
 */
namespace Common.Message.CubeMessages.PayLink
{
    public class MerchantDetailsReq : PayLinkRequestBase
    {
    }

    public class MerchantDetailsRes : PayLinkResponseBase
    {
        public string MerchantName { get; set; }
        public string MobileNumber { get; set; }
        public string CategoryCodeName { get; set; }
        /// <summary>
        /// Nullable, so a merchant may have no category code, and CategoryCodeName may then be null
        /// too.
        /// </summary>
        public int? CategoryCodeId { get; set; }
    }

    public class UpdateTokenReq : PayLinkRequestBase
    {
        public string FBToken { get; set; }
    }

    public class UpdateTokenRes : PayLinkResponseBase
    {
    }
}
