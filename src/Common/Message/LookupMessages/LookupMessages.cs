/*
 * A lookup fetch: the request picks a LookupEntities entity, a bank, an optional merchant and a
 * language, and the response returns display-name and value pairs.
 */
using Common.Constants;
using System.Collections.Generic;

namespace Common.Message.LookupMessages
{
    public class Lookup
    {
        public string DisplayName { get; set; }
        public string Value { get; set; }
    }

    public class FetchLookupReq
    {
        public LookupEntities Entity { get; set; }
        public int BankId { get; set; }
        public int? MerchantRefId { get; set; }
        public string Language { get; set; }
    }

    public class FetchLookupRes : ResponseBase
    {
        public List<Lookup> Lookup { get; set; }
    }
}
