using Common.Message.CubeMessages.PayLink;
using Common.Message.CubeMessages.P2P;
using Common.Message.CubeMessages.Wallet;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>
    /// Fixes the generic transaction service to the SendM2M request and response types.
    /// </summary>
    public class M2MTransactionService : M2MTransactionService<SendM2MReq, SendM2MRes>
    {
    }

}
