using Common.Exceptions;
using Common.Message.MerchantMessages;
using Framework.Core;
using Framework.Definitions;
using Framework.Manager;
using SOLRANEX.DBHelper;
using SOLRANEX.Security;

namespace SOLRANEX.MerchantManagement
{
    /// <summary>
    /// Opens a temporary mVisa account numbered from the bank's mVisa BIN (the BIN followed by the
    /// account's serial, 16 digits); the caller makes it permanent when it takes it.
    /// </summary>
    public class MVisaBinMerchant : CubeOperationBase<MVisaBinMerchantReq, MVisaBinMerchantRes>
    {
        protected override void Execute(MVisaBinMerchantReq requestParameter, MVisaBinMerchantRes responseParameter)
        {
            string bin = CacheManager.Instance.GetBankConfiguration(requestParameter.BankId)?.mVisaBin;
            if (string.IsNullOrEmpty(bin))
            {
                throw new SOLRANEXSystemException("The bank has no mVisa BIN");
            }
            long id = RegistrationDBHelper.Insert("mVisaAccount", "BankId,IsTemp,IsMerchant", new { requestParameter.BankId, IsTemp = true, requestParameter.IsMerchant });
            string accountId = bin + id.ToString().PadLeft(16 - bin.Length, '0');
            DataAccess.Execute("update \"mVisaAccount\" set \"AccountId\" = @account where \"Id\" = @id", new { account = RC4DataEncryption.EncryptData(accountId), id });
            responseParameter.NewId = id;
            responseParameter.NewmVisaAccountId = accountId;
            responseParameter.NewMerchantAccountId = accountId;
            responseParameter.Success = SuccessEnum.Success;
        }
    }
}
