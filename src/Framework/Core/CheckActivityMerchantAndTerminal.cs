/*
 * Decides whether a request may go on with the merchant and terminal it carries. IsValid is true
 * only when all of these hold: both exist, the merchant's terminals are active, and the terminal's
 * Status equals TerminalStatus.Active. For the PayByApp channel the merchant must also have
 * IsMerchantApp set; every other channel skips that last check.
 */
using Common.Constants;
using Common.Message.Framework.core;

namespace Framework.Core
{
    /// <summary>Whether the merchant's terminals are active, the terminal is enabled and, for the merchant app, the merchant uses it.</summary>
    public class CheckActivityMerchantAndTerminal : CubeOperationBase<CheckActivityMerchantAndTerminalReq, CheckActivityMerchantAndTerminalRes>
    {
        protected override void Execute(CheckActivityMerchantAndTerminalReq requestParameter, CheckActivityMerchantAndTerminalRes responseParameter)
        {
            var merchant = requestParameter.CurrentMerchant;
            var terminal = requestParameter.CurrentTerminal;
            responseParameter.IsValid = merchant != null && merchant.IsTerminalsActive && terminal != null && terminal.Status == (int)TerminalStatus.Active
                && (requestParameter.CheckForChannel != TransactionChannel.PayByApp || merchant.IsMerchantApp);
        }

        /// <summary>
        /// Empty override: no communication log row is written for this check.
        /// </summary>
        protected override void AfterExecute(CheckActivityMerchantAndTerminalReq requestParameter, CheckActivityMerchantAndTerminalRes responseParameter)
        {
        }
    }
}
