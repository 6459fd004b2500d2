using Common.Constants;
using Common.Message.LookupMessages;
using Framework.Core;
using Framework.Definitions;
using SOLRANEX.DBHelper;
using System.Linq;

namespace SOLRANEX.LookupManagement
{
    /// <summary>The entries of a lookup list; TerminalList is a merchant's terminals by terminal id.</summary>
    public class FetchLookup : CubeOperationBase<FetchLookupReq, FetchLookupRes>
    {
        protected override void Execute(FetchLookupReq requestParameter, FetchLookupRes responseParameter)
        {
            if (requestParameter.Entity == LookupEntities.TerminalList)
            {
                responseParameter.Lookup = TerminalWithTypeDbHepler.GetAllMerchantTerminalsWithTypes(requestParameter.MerchantRefId.GetValueOrDefault())
                    .Select(t => new Lookup { DisplayName = t.TerminalId, Value = t.NodeId }).ToList();
            }
            responseParameter.Success = SuccessEnum.Success;
        }
    }
}
