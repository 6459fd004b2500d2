using Common.Message.Framework.core;

namespace Framework.Core
{
    /// <summary>The channel settings that a merchant's requests are served with.</summary>
    public class FetchMerchantChannel : CubeOperationBase<FetchMerchantChannelReq, FetchMerchantChannelRes>
    {
        protected override void Execute(FetchMerchantChannelReq requestParameter, FetchMerchantChannelRes responseParameter)
        {
            var merchant = requestParameter.Merchant;
            responseParameter.MerchantRefIdForSupportServices = merchant.MerchantRefId;
            responseParameter.MerchantIdForSupportServices = merchant.MerchantId;
            responseParameter.MerchantSecureKey = merchant.MerchantSecureKey;
            responseParameter.CountryId = merchant.CountryId;
            responseParameter.Success = true;
        }

        protected override void AfterExecute(FetchMerchantChannelReq requestParameter, FetchMerchantChannelRes responseParameter)
        {
        }
    }
}
