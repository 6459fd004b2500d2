/*
 * Copies a merchant's channel flags, account ids and keys from the request's Merchant into the
 * response. It adds the UPG account's data and the MiGS and MPGS account ids looked up by merchant
 * and bank. A null Merchant throws on first use and the base reports it as an error; otherwise
 * Success is set at the end. AfterExecute is emptied, so no communication log row is written for
 * this call.
 */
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
            responseParameter.IsDomesticRoute = merchant.IsDomesticRoute;
            responseParameter.UPGAccountId = merchant.UPGAccountId;
            responseParameter.IsTerminalsActive = merchant.IsTerminalsActive;
            responseParameter.IsAllowCard = merchant.IsAllowCard;
            responseParameter.IsTahweel = merchant.IsTahweel;
            responseParameter.WalletAccountId = merchant.WalletAccountId;
            responseParameter.IsmVisa = merchant.IsmVisa;
            responseParameter.mVisaAccountId = merchant.mVisaAccountId;
            responseParameter.Enforce3DSecure = merchant.Enforce3DSecure;
            responseParameter.YallaPay = merchant.YallaPay;
            responseParameter.IsBenefit = merchant.IsBenefit;
            responseParameter.IsPresentment = merchant.IsPresentment;
            responseParameter.TermsAndConditions = merchant.TermsAndConditions;
            responseParameter.TermsAndConditionsEnabled = merchant.TermsAndConditionsEnabled;
            // The UPG account is read only for a UPG merchant; when no row is found, the four UPG
            // fields keep their defaults.
            var upgAccount = merchant.IsUPG ? UPGAccountDataDBHelper.GetUPGAccountData(merchant.UPGAccountId) : null;
            if (upgAccount != null)
            {
                responseParameter.UPGMerchantId = upgAccount.UPGMerchantId;
                // The stored secret goes through RC4DataEncryption.DecryptData, so the response
                // carries it decrypted.
                responseParameter.UPGSecretKey = RC4DataEncryption.DecryptData(upgAccount.UPGSecretKey);
                responseParameter.DigitalQRTerminalId = upgAccount.DigitalQRTerminalId;
                responseParameter.WebTerminalId = upgAccount.WebTerminalId;
            }
            // Only a TouchPoint merchant passes on its account id, and IsAllowPoint is true just
            // when that id is non-null.
            responseParameter.TouchPointAccountId = merchant.IsTouchPoint ? merchant.TouchPointAccountId : null;
            responseParameter.IsAllowPoint = responseParameter.TouchPointAccountId != null;
            responseParameter.IsMeeza = merchant.IsMeeza;
            responseParameter.IsNPG = merchant.IsNPG;
            // A merchant with no BankId is looked up with bank 0. Each lookup is reduced to the
            // matching account ids, and the list may be empty.
            responseParameter.MiGSAccountId = MiGSAccountDBHelper.GetMiGSAccountByMerchantRefId(merchant.MerchantRefId, merchant.BankId ?? 0).Select(a => a.Id).ToList();
            responseParameter.MPGSAccountId = MPGSAccountDBHelper.GetMPGSAccountByMerchantRefId(merchant.MerchantRefId, merchant.BankId ?? 0).Select(a => a.Id).ToList();
            responseParameter.CyberSourceAccountId = CyberSourceAccountDBHelper.GetCyberSourceAccountByMerchantRefId(merchant.MerchantRefId, merchant.BankId ?? 0);
            // EPGAccountId is passed on only for an EPG merchant.
            responseParameter.EPGAccountId = merchant.IsEPG ? merchant.EPGAccountId : null;
            responseParameter.IsPayLink = merchant.IsPayLink;
            responseParameter.Enforce3DSecure = merchant.Enforce3DSecure;
            responseParameter.TermsAndConditions = merchant.TermsAndConditions;
            responseParameter.TermsAndConditionsEnabled = merchant.TermsAndConditionsEnabled;
            responseParameter.WalletAccountId = merchant.WalletAccountId;
            responseParameter.IsTahweel = merchant.IsTahweel;
            responseParameter.mVisaAccountId = merchant.mVisaAccountId;
            responseParameter.IsmVisa = merchant.IsmVisa;
            responseParameter.IsTerminalsActive = merchant.IsTerminalsActive;
            responseParameter.IsBenefit = merchant.IsBenefit;
            responseParameter.IsAllowCard = merchant.IsAllowCard;
            responseParameter.Success = true;
        }

        protected override void AfterExecute(FetchMerchantChannelReq requestParameter, FetchMerchantChannelRes responseParameter)
        {
        }
    }
}
