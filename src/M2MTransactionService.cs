/*
 * Fixes the generic service to SendM2MReq and SendM2MRes, adding nothing else.
 */
using Common.Message.CubeMessages.PayLink;

namespace SOLRANEX.PayLinkManagement
{
    public class M2MTransactionService : M2MTransactionService<SendM2MReq, SendM2MRes>
    {
    }

}
