/*
 * Messages for opening a support ticket from the merchant app and for fetching the lookup lists
 * its form needs, request types and severities. OpenSupportTicketRes returns the ids of the new
 * request and of its first message.
 */
using Common.Message.LookupMessages;
using System.Collections.Generic;

namespace Common.Message.CubeMessages.PayLink
{
    /// <summary>A support ticket opened from the merchant app, with its first message.</summary>
    public class OpenSupportTicketReq : PayLinkRequestBase
    {
        public int RequestTypeId { get; set; }
        public int SeverityTypeId { get; set; }
        public int UserId { get; set; }
        public string Details { get; set; }
    }

    public class OpenSupportTicketRes : PayLinkResponseBase
    {
        public long MerchantRequestId { get; set; }
        public long MerchantRequestMessageId { get; set; }
    }

    public class OpenSupportTicketLookupsReq : PayLinkRequestBase
    {
    }

    public class OpenSupportTicketLookupsRes : PayLinkResponseBase
    {
        /// <summary>
        /// Both lists are null until filled; the spellings MerchantrequestTypesLookup and
        /// ServerityListLookup are the names callers must use.
        /// </summary>
        public List<Lookup> MerchantrequestTypesLookup { get; set; }
        public List<Lookup> ServerityListLookup { get; set; }
    }
}
