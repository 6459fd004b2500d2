/*
 * Closes the generic OpenSupportTickeLookups operation over the PayLink
 * OpenSupportTicketLookupsReq and OpenSupportTicketLookupsRes messages and adds no members.
 */
using SOLRANEX.MerchantManagement;

namespace SOLRANEX.PayLinkManagement
{
    public class OpenSupportTickeLookupstService : OpenSupportTickeLookups<Common.Message.CubeMessages.PayLink.OpenSupportTicketLookupsReq, Common.Message.CubeMessages.PayLink.OpenSupportTicketLookupsRes>
    {
    }
}
