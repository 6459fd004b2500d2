/*
 * Looks up one exchange rate, either by record id or by currency code. The generic class overrides
 * Execute rather than ExecuteInternal. The non-generic class fixes the request and response types.
 */
namespace SOLRANEX.PayLinkManagement
{
    using Common.Constants;
    using Common.Message.PaylinkExchangeRateMessages;
    using DBHelper;
    using Framework.Core;

    public class FetchExchangeRateService : FetchExchangeRateService<FetchExchangeRateReq, FetchExchangeRateRes>
    { }


    public class FetchExchangeRateService<T, R> : PayLinkOperationBase<T, R>
        where T : FetchExchangeRateReq, new()
        where R : FetchExchangeRateRes, new()
    {
        /// <summary>
        /// Execute the operation
        /// </summary>
        protected override void Execute(T requestParameter, R responseParameter)
        {
            // Only a positive Id selects the id lookup; 0 or a negative value falls back to
            // CurrencyCode. Both branches set Success to true whatever the helper returns.
            if (requestParameter.Id > 0L)
            {
                responseParameter.ExRate = ExchangeRateDBHelper.GetExchangeRate(requestParameter.Id);
                responseParameter.Success = true;
            }
            else
            {
                responseParameter.ExRate = ExchangeRateDBHelper.GetExchangeRateByCurrCode(requestParameter.CurrencyCode);                
                responseParameter.Success = true;
            }
        }
    }
}
