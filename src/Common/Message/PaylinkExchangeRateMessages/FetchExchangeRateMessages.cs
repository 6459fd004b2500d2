/*
 * Exchange-rate fetch over the PayLink bases: the request gives an Id and a currency code, and the
 * response returns one ExchangeRate record.
 */
using Common.DbPropertyLayer;
using Common.Message.CubeMessages.PayLink;

namespace Common.Message.PaylinkExchangeRateMessages
{
    public class FetchExchangeRateReq : PayLinkRequestBase
    {
        public long Id { get; set; }
        public string CurrencyCode { get; set; }
    }

    public class FetchExchangeRateRes : PayLinkResponseBase
    {
        public ExchangeRate ExRate { get; set; }
    }
}
