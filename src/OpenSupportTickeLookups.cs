/*
 * Fills the choice lists for the open-support-ticket screen. It runs one FetchLookup operation
 * twice, first for merchant request types and then for severity types, both in the caller's
 * request language. Each list is filled on its own when its call succeeds. The overall Success is
 * true only if both calls succeed. If either fails, the response carries a generic error message,
 * though a list that did load is still returned.
 */
using Common.Constants;
using Common.Exceptions;
using Framework.Core;
using Framework.Definitions;
using Framework.Manager;
using Common.Message.CubeMessages.PayLink;
using Common.Message.MerchantMessages;
using Common.DbPropertyLayer;
using Common.Message.SupportTicketMessages;
using Newtonsoft.Json;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.SupportTicketManagement;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Common.Message.LookupMessages;
using Common.Constants.Resources;

namespace SOLRANEX.PayLinkManagement
{
    public class OpenSupportTickeLookups<T, R> : PayLinkOperationBase<T, R>
        where T : Common.Message.CubeMessages.PayLink.OpenSupportTicketLookupsReq, new()
        where R : Common.Message.CubeMessages.PayLink.OpenSupportTicketLookupsRes, new()
    {
         protected override void ExecuteInternal(T requestParameter, R responseParameter)
         {
            SOLRANEX.LookupManagement.FetchLookup fetchLookup = new SOLRANEX.LookupManagement.FetchLookup();
            fetchLookup.AllowAnonymous = true;
            // RequestLanguage is passed as text, so the lookup service gets the language in the
            // form its ToString gives.
            FetchLookupRes fetchLookupRes = fetchLookup.ExecuteOperation(new FetchLookupReq()
            {
                Entity = LookupEntities.MerchantRequestType,
                Language = RequestLanguage.ToString()
            });
            // Removes five request types by exact display-name match, each listed once in Arabic
            // and once in English. Because the match is exact, a name that differs in spelling or
            // spacing is not removed.
            if (fetchLookupRes.Success == SuccessEnum.Success)
                responseParameter.MerchantrequestTypesLookup = fetchLookupRes.Lookup.Where(x => x.DisplayName != "نسيت كلمة المرور" && x.DisplayName != "Forget Password" && x.DisplayName != "طلب لفات الورق" && x.DisplayName != "Paper rolls request" && x.DisplayName != "ماكينة مكسورة" && x.DisplayName != "Broken terminal" && x.DisplayName != "ماكينة غير متصلة" && x.DisplayName != "Offline POS Temrinal" && x.DisplayName != "مشكلة فى الماكينة" && x.DisplayName != "Terminal problem").ToList();
            // The same FetchLookup instance is reused. This second call runs even when the first
            // one failed.
            FetchLookupRes response = fetchLookup.ExecuteOperation(new FetchLookupReq()
            {
                Entity = LookupEntities.ServeityType,
                Language = RequestLanguage.ToString()
            });
            if (response.Success == SuccessEnum.Success)
                responseParameter.ServerityListLookup = response.Lookup;

            // For example, if request types succeed and severities fail,
            // MerchantrequestTypesLookup is filled but Success is false and Message is
            // ErrorOccured.
            responseParameter.Success = fetchLookupRes.Success == SuccessEnum.Success && response.Success == SuccessEnum.Success;
            if (!responseParameter.Success)
                responseParameter.Message = ErrorMessages.ErrorOccured;
        }

    }
}
