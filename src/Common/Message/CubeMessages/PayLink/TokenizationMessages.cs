using System.Collections.Generic;

namespace Common.Message.CubeMessages.PayLink
{
    /// <summary>A card-tokenization payment session for one of the merchant's customers.</summary>
    public class GetSessionForCustomerReq : PayLinkRequestBase
    {
        public string CustomerId { get; set; }
        public decimal Amount { get; set; }
    }

    public class GetSessionForCustomerRes : PayLinkResponseBase
    {
        public string SessionId { get; set; }
    }

    /// <summary>The cards a customer saved at the tokenization service, within a session opened for them.</summary>
    public class GetAllCardsForCustomerReq : PayLinkRequestBase
    {
        public string CustomerId { get; set; }
        public string SessionId { get; set; }
        public decimal Amount { get; set; }
    }

    public class GetAllCardsForCustomerRes : PayLinkResponseBase
    {
        public List<CardsListData> cardsLists { get; set; }
    }

    public class CardsListData
    {
        public string CardId { get; set; }
        public string DisplayName { get; set; }
    }
}
