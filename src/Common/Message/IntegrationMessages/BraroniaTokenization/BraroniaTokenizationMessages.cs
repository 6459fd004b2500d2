/*
 * Declares two steps of a card lookup: CreatePaymentSessionRes returns a SessionId, and
 * AllCardsForCustomerReq sends that SessionId with the same Amount and CustomerId to get the
 * customer's cards as CardsListData.
 */
using Common.Message.CubeMessages.PayLink;
using System.Collections.Generic;

namespace Common.Message.IntegrationMessages.BraroniaTokenization
{
    public class CreatePaymentSessionReq
    {
        public decimal Amount { get; set; }
        public string CustomerId { get; set; }
    }

    public class CreatePaymentSessionRes
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string SessionId { get; set; }
    }

    public class AllCardsForCustomerReq
    {
        public decimal Amount { get; set; }
        public string CustomerId { get; set; }
        public string SessionId { get; set; }
    }

    public class AllCardsForCustomerRes
    {
        public bool Success { get; set; }
        public List<CardsListData> cardsLists { get; set; }
    }
}
