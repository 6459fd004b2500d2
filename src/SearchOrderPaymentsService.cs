/*
 * Closes the generic order payments search over its message types.
 */
using Common.Message.CubeMessages.PayLink;


namespace SOLRANEX.PayLinkManagement
{
    public class SearchOrderPaymentsService : SearchOrderPaymentsService<SearchOrderPaymentsReq, SearchOrderPaymentsRes>
    {
    }
}
