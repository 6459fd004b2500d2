using Common.Message.CubeMessages;
using Framework.Core;
using Framework.Definitions;
using SOLRANEX.DBHelper;

namespace SOLRANEX.CubeManagement
{
    /// <summary>The merchant's shadow balance: a reservation (TrxnAction 1) is valid while the merchant stays within its limit.</summary>
    public class BalanceManagement : CubeOperationBase<ShadowBalanceReq, ShadowBalanceRes>
    {
        protected override void Execute(ShadowBalanceReq requestParameter, ShadowBalanceRes responseParameter)
        {
            responseParameter.IsValid = requestParameter.TrxnAction != 1 || ShadowBalanceDBHelper.Reserve(requestParameter.MerchantRefId, requestParameter.TrxnAmount);
            responseParameter.Success = SuccessEnum.Success;
        }
    }
}
