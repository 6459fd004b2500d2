/*
 * Holds the data shapes for merchant support tickets: the ticket itself, the messages on it, the
 * lookup rows for request types and severities with English and Arabic names, and a slim search
 * row. A ticket points to its type and severity by id, and each message points to its ticket
 * through MerchantRequestId.
 */
using System;

namespace Common.DbPropertyLayer
{
    /// <summary>A support ticket that a merchant or terminal user opened for the bank.</summary>
    public class MerchantRequest
    {
        public long Id { get; set; }
        public int RequestTypeId { get; set; }
        public DateTime RequestDateTime { get; set; }
        public int MerchantRefId { get; set; }
        public int TerminalNodeId { get; set; }
        public int SeverityTypeId { get; set; }
        public int CreatorId { get; set; }
        /// <summary>
        /// IsHandled is one flag, so a ticket is either open or handled, with no state in between.
        /// </summary>
        public bool IsHandled { get; set; }
        public string Comments { get; set; }
        public string Details { get; set; }
    }

    public class MerchantRequestMessage
    {
        /// <summary>
        /// This is an int, so it can refer only to tickets whose long Id is at most int.MaxValue
        /// (2147483647).
        /// </summary>
        public int MerchantRequestId { get; set; }
        public int UserId { get; set; }
        public string MessageDetails { get; set; }
        public DateTime MessageDate { get; set; }
    }

    public class MerchantRequestType
    {
        public int Id { get; set; }
        public string RequestName { get; set; }
        public string RequestNameAr { get; set; }
    }

    public class SupportTicketSeverityType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string NameAr { get; set; }
    }

    /// <summary>A row of a support-ticket search.</summary>
    public class SearchSupportTicket
    {
        public long Id { get; set; }
        public int RequestTypeId { get; set; }
        public DateTime RequestDateTime { get; set; }
        public bool IsHandled { get; set; }
    }
}
