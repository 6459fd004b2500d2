/*
 * Builds a Samsung Pay create-transaction request from the transaction plus the merchant, merchant
 * channel and service id that the caller set on the adapter beforehand.
 */
using Common.Constants;
using Common.Message.CubeMessages;
using Common.Message.IntegrationMessages;
using Common.Message.IntegrationMessages.Samsung;
using Framework.Manager;
using System;
using System.Globalization;
using System.Linq;

namespace SOLRANEX.Adapters
{
    /// <summary>Builds wallet (Samsung Pay web checkout) transactions: the merchant's service id, the amount and the return URL.</summary>
    public class GenericMessagesAdapter : MessagesAdapter
    {
        public override ExternalRequestBase ConvertToExternalRequest(ExecuteTransactionReq request, MessageFormat messageFormat)
        {
            // CurrencyCodeTrxn is compared with each cached currency's numeric Id as a string.
            // When nothing matches, the code is sent on unchanged, so "840" with no cached Id 840
            // goes out as "840".
            var currency = CacheManager.Instance.CurrencyList.FirstOrDefault(c => c.Id.ToString() == request.CurrencyCodeTrxn);
            return new CreateTransactionReq
            {
                callback = request.ResponseUrl,
                serviceId = SamsungServiceId,
                orderNumber = Guid.NewGuid().ToString("N"),
                merchantName = TransactionMerchant?.MerchantName,
                merchantReference = MerchantChannel?.MerchantIdForSupportServices.ToString("0"),
                currency = currency?.Code ?? request.CurrencyCodeTrxn,
                total = decimal.Parse(request.AmountTrxn, CultureInfo.InvariantCulture)
            };
        }
    }
}
