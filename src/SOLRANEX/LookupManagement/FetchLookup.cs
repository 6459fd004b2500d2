/*
 * Fills a request's lookup list according to its Entity: merchant terminals, merchant request
 * types or support ticket severity types, each turned into display name and value pairs. Only one
 * branch matches a given Entity. For any other Entity the Lookup stays as the response had it, and
 * Success is still set.
 */
using Common.Constants;
using Common.Message.LookupMessages;
using Framework.Core;
using Framework.Definitions;
using SOLRANEX.DBHelper;
using System;
using System.Linq;

namespace SOLRANEX.LookupManagement
{
    /// <summary>The entries of a lookup list, named in the request's Language; TerminalList is a merchant's terminals by terminal id.</summary>
    public class FetchLookup : CubeOperationBase<FetchLookupReq, FetchLookupRes>
    {
        protected override void Execute(FetchLookupReq requestParameter, FetchLookupRes responseParameter)
        {
            // Terminals show their TerminalId and carry their NodeId as the value. A missing
            // MerchantRefId is passed as 0.
            if (requestParameter.Entity == LookupEntities.TerminalList)
            {
                responseParameter.Lookup = TerminalWithTypeDbHepler.GetAllMerchantTerminalsWithTypes(requestParameter.MerchantRefId.GetValueOrDefault())
                    .Select(t => new Lookup { DisplayName = t.TerminalId, Value = t.NodeId }).ToList();
            }
            // Language is matched case-insensitively, so "AR" or "ar" selects the Arabic names. An
            // empty or unparsable Language falls back to the default names.
            bool arabic = Enum.TryParse(requestParameter.Language, true, out CUBELang language) && language == CUBELang.ar;
            if (requestParameter.Entity == LookupEntities.MerchantRequestType)
            {
                responseParameter.Lookup = MerchantRequestTypesDBHelper.GetAllMerchantRequestTypes()
                    .Select(t => new Lookup { DisplayName = arabic ? t.RequestNameAr : t.RequestName, Value = t.Id.ToString() }).ToList();
            }
            if (requestParameter.Entity == LookupEntities.ServeityType)
            {
                responseParameter.Lookup = SupportTiecktSeverityTypesDBHelper.GetAllSupportTiecktSeverityTypes()
                    .Select(t => new Lookup { DisplayName = arabic ? t.NameAr : t.Name, Value = t.Id.ToString() }).ToList();
            }
            responseParameter.Success = SuccessEnum.Success;
        }
    }
}
