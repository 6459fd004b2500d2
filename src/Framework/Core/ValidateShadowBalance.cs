using Common.Message.BalanceManagement;
using SOLRANEX.DBHelper;
using SOLRANEX.Utilities;
using System;

namespace Framework.Core
{
    /// <summary>Keeps a merchant's transactions within its shadow-balance limit.</summary>
    public class ValidateShadowBalance
    {
        /// <summary>Counts the transaction against the merchant's limit; fails, counting nothing, when the limit would be passed.</summary>
        public ValidateShadowBalanceRes ShadowBalanceCheckLimit(ValidateShadowBalanceReq request, bool isRefund, bool isReversal)
        {
            decimal amount = AmountConverter.ConvertFromPiaster(Convert.ToDecimal(request.TxnAmount), CurrencyManagement.GetDecimalFraction(request.CurrencyId));
            bool fits = ShadowBalanceDBHelper.Reserve(request.CurrentMerchant.MerchantRefId, amount);
            return new ValidateShadowBalanceRes { Success = fits, ErrorMessage = fits ? null : "The amount passes the merchant's shadow-balance limit" };
        }
    }
}
