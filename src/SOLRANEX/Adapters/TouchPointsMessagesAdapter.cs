/*
 * Builds a Touch Points payment-initiation request. Merchant and sub-merchant identity come from
 * the SharedReq in AdditionalData; the card, transaction type and amount come from the transaction
 * and the adapter's context.
 */
using Common.Constants;
using Common.Message.CubeMessages;
using Common.Message.IntegrationMessages;
using Common.Message.IntegrationMessages.RENMETECTouchPoints;

namespace SOLRANEX.Adapters
{
    /// <summary>Builds loyalty-points (RENMETEC Touch Points) requests: the merchants of AdditionalData (a SharedReq) and the card.</summary>
    public class TouchPointsMessagesAdapter : MessagesAdapter
    {
        public override ExternalRequestBase ConvertToExternalRequest(ExecuteTransactionReq request, MessageFormat messageFormat)
        {
            // AdditionalData must hold a SharedReq, otherwise the cast throws before any field is
            // read.
            var merchants = (SharedReq)AdditionalData;
            return new PaymentInitiationReq
            {
                merchantId = merchants.merchantId,
                merchantName = merchants.merchantName,
                subMerchantId = merchants.subMerchantId,
                subMerchantName = merchants.subMerchantName,
                terminalId = TransactionTerminal?.TerminalId.ToString("0"),
                transactionType = TransactionTypeId,
                cardNumber = request.PAN,
                cardHolderName = request.CardHolderName,
                expiryDate = request.DateExpiration,
                amount = long.Parse(request.AmountTrxn)
            };
        }
    }
}
