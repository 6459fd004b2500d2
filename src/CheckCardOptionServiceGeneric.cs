/*
 * Reports whether card payment is available for the requesting terminal. It combines the
 * terminal's card flag from the inherited requestTerminal with the cached configuration of the
 * bank found through the inherited requestMerchant.
 */
namespace SOLRANEX.PayLinkManagement
{
    using Common.DbPropertyLayer;
    using Common.Message;
    using Common.Message.MoMoPayManagement;
    using Framework.Core;
    using Framework.Manager;

    public class CheckCardOptionService<T, R> : PayLinkOperationBase<T, R>
       where T : CheckCardOptionReq, new()
       where R : CheckCardOptionRes, new()
    {
        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            // A merchant without a BankId is looked up as bank 0. If no configuration is found,
            // IsCardEnabled keeps its default and the call still succeeds.
            BankConfiguration bankConfiguration = CacheManager.Instance.GetBankConfiguration(this.requestMerchant.BankId.GetValueOrDefault());

            if (bankConfiguration != null)
            {
                // The terminal must allow cards, and the bank must have either e-commerce or POS
                // enabled.
                responseParameter.IsCardEnabled = this.requestTerminal.IsCard && (bankConfiguration.IsEcommerce || bankConfiguration.IsPos);
            }

            responseParameter.Success = true;
        }
    }
}
