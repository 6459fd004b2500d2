using Common.Constants;
using Common.Message.CubeMessages;
using Common.Message.IntegrationMessages;
using Common.Message.IntegrationMessages.Benefit;

namespace SOLRANEX.Adapters
{
    /// <summary>Builds the BENEFIT payment initiation of a transaction: the order is the track id, the merchant and terminal travel in user fields.</summary>
    public class BenefitMessagesAdapter : MessagesAdapter
    {
        public override ExternalRequestBase ConvertToExternalRequest(ExecuteTransactionReq request, MessageFormat messageFormat)
        {
            return new BenefitPayReq
            {
                action = request.ActionCode,
                amt = request.AmountTrxn,
                currencycode = request.CurrencyCodeTrxn,
                trackId = request.OrderId,
                responseURL = request.ResponseUrl,
                errorURL = request.ResponseUrl,
                udf1 = request.MerchantReference,
                udf2 = request.CardAcceptorIDcode,
                udf3 = request.CardAcceptorTerminalID
            };
        }
    }
}
