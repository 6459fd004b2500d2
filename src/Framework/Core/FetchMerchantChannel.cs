using Common.Message.Framework.core;
using SOLRANEX.DBHelper;
using SOLRANEX.Security;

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
            responseParameter.IsUPG = merchant.IsUPG;
            responseParameter.UPGAccountId = merchant.UPGAccountId;
            var upgAccount = merchant.IsUPG ? UPGAccountDataDBHelper.GetUPGAccountData(merchant.UPGAccountId) : null;
            if (upgAccount != null)
            {
                responseParameter.UPGMerchantId = upgAccount.UPGMerchantId;
                responseParameter.UPGSecretKey = RC4DataEncryption.DecryptData(upgAccount.UPGSecretKey);
                responseParameter.DigitalQRTerminalId = upgAccount.DigitalQRTerminalId;
                responseParameter.WebTerminalId = upgAccount.WebTerminalId;
            }
            responseParameter.WalletAccountId = merchant.WalletAccountId;
            responseParameter.mVisaAccountId = merchant.mVisaAccountId;
            responseParameter.IsTahweel = merchant.IsTahweel;
            responseParameter.IsAllowCard = merchant.IsAllowCard;
            responseParameter.Success = true;
        }

        protected override void AfterExecute(FetchMerchantChannelReq requestParameter, FetchMerchantChannelRes responseParameter)
        {
        }
    }
}
