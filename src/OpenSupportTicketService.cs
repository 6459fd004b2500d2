/*
 * Closes the generic OpenSupportTicket operation over the PayLink OpenSupportTicketReq and
 * OpenSupportTicketRes messages and adds no members.
 */
using SOLRANEX.MerchantManagement;

namespace SOLRANEX.PayLinkManagement
{
    public class OpenSupportTicketService : OpenSupportTicket<Common.Message.CubeMessages.PayLink.OpenSupportTicketReq, Common.Message.CubeMessages.PayLink.OpenSupportTicketRes>
    {
    }
}
