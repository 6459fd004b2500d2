using Common.Constants;
using Common.Message.BalanceManagement;
using SOLRANEX.DBHelper;

namespace Framework.Core
{
    /// <summary>
    /// The shadow balance of a merchant: the debits sent to a host and not yet settled into its balance
    /// (AMSBalance). A debit is held only while the balance less the shadow balance covers it.
    /// </summary>
    public class ValidateShadowBalance
    {
        /// <summary>Holds the debit (amount, tip and fee) in the shadow balance; excludeBalanceLimit holds it uncovered, and withoutBalanceUpdate holds nothing.</summary>
        public ValidateShadowBalanceRes ShadowBalanceCheckLimit(ValidateShadowBalanceReq request, bool excludeBalanceLimit, bool withoutBalanceUpdate)
        {
            if (withoutBalanceUpdate)
            {
                return new ValidateShadowBalanceRes { Success = true };
            }
            bool held = AMSBalanceDBHelper.HoldShadowBalance(request.CurrentMerchant.MerchantRefId, Total(request), excludeBalanceLimit);
            return new ValidateShadowBalanceRes { Success = held, IsShadowUpdated = held, ErrorMessage = held ? null : MwServerConstants.InsufficientBalance };
        }

        /// <summary>Releases a debit the host refused.</summary>
        public ValidateShadowBalanceRes ShadowBalanceFail(ValidateShadowBalanceReq request)
        {
            if (request.IsShadowUpdated)
            {
                AMSBalanceDBHelper.HoldShadowBalance(request.CurrentMerchant.MerchantRefId, -Total(request), true);
            }
            return new ValidateShadowBalanceRes { Success = true };
        }

        /// <summary>Settles a debit the host approved: the balance gives its net amount and, when it was held, the hold is released.</summary>
        public ValidateShadowBalanceRes ShadowBalanceSuccess(ValidateShadowBalanceReq request, bool isHeld)
        {
            AMSBalanceDBHelper.SettleShadowBalance(request.CurrentMerchant.MerchantRefId, isHeld ? Total(request) : 0, request.NetAmount);
            return new ValidateShadowBalanceRes { Success = true };
        }

        /// <summary>Releases the merchant's hold of a debit the host refused.</summary>
        public ValidateShadowBalanceRes UpdateShadowBalanceFail(ValidateShadowBalanceReq request, decimal merchantRefId)
        {
            AMSBalanceDBHelper.HoldShadowBalance((int)merchantRefId, -Total(request), true);
            return new ValidateShadowBalanceRes { Success = true };
        }

        private static decimal Total(ValidateShadowBalanceReq request)
        {
            return decimal.Parse(request.TxnAmount) + decimal.Parse(request.TipAmount ?? "0") + decimal.Parse(request.FeeAmount ?? "0");
        }
    }
}
