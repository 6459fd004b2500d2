using Common.Message.Framework.core;
using SOLRANEX.DBHelper;
using SOLRANEX.Security;
using System.Linq;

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
            }
            responseParameter.MiGSAccountId = MiGSAccountDBHelper.GetMiGSAccountByMerchantRefId(merchant.MerchantRefId, merchant.BankId.GetValueOrDefault()).Select(a => a.Id).ToList();
            responseParameter.MPGSAccountId = MPGSAccountDBHelper.GetMPGSAccountByMerchantRefId(merchant.MerchantRefId, merchant.BankId.GetValueOrDefault()).Select(a => a.Id).ToList();
            responseParameter.Success = true;
        }

        protected override void AfterExecute(FetchMerchantChannelReq requestParameter, FetchMerchantChannelRes responseParameter)
        {
        }
    }
}
