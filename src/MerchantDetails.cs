/*
 * Returns details of the merchant that PayLinkOperationBase resolved for the request, without any
 * further lookup.
 */
using Common.Message.CubeMessages.PayLink;
using Framework.Core;

namespace SOLRANEX.PayLinkManagement
{
    public class MerchantDetails : MerchantDetails<MerchantDetailsReq, MerchantDetailsRes> { }

    public class MerchantDetails<T, R> : PayLinkOperationBase<T, R>
        where T : MerchantDetailsReq, new()
        where R : MerchantDetailsRes, new()
    {
        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            responseParameter.MerchantName = requestMerchant.MerchantName;
            // MobileNumber is filled from the merchant's CreditorAccountNumber.
            responseParameter.MobileNumber = requestMerchant.CreditorAccountNumber;
            responseParameter.CategoryCodeName = requestMerchant.CategoryCodeName;
            responseParameter.CategoryCodeId = requestMerchant.CategoryCodeId;
            responseParameter.Success = true;
        }
    }
}
