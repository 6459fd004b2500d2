/*
 * Lists the states of a country from the cached country and state lists. ValidateRequest throws
 * when CountryId is missing or is not in the cached countries. BeforeExecute fills the internal
 * request and turns its errors into a failed response. Execute filters the cached states by
 * country id and maps each one to an id and name pair.
 */
using Common.Constants;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using Framework.Manager;
using System;
using System.Linq;

namespace SOLRANEX.PayLinkManagement
{
    public class GetCountryStateService : GetCountryStateService<GetCountryStateReq, GetCountryStateRes> { }
    public class GetCountryStateService<T, R> : CubeOperationBase<T, R>
        where T : GetCountryStateReq, new()
        where R : GetCountryStateRes, new()
    {
        protected override void ValidateRequest(T requestParameter)
        {
            // A null id is reported as a missing required field before the cache is searched.
            if (requestParameter.CountryId == null)
            {
                throw new SOLRANEXSystemException(string.Format(MwServerConstants.RequestFieldsRequiredError, "Country Id"));
            }

            var validCountry = CacheManager.Instance.CountryList.Any(x => x.Id == requestParameter.CountryId);

            if (!validCountry)
            {
                throw new SOLRANEXSystemException(MwServerConstants.NotValidMerchantCountryId);
            }
        }
        protected override void BeforeExecute(T requestParameter, R responseParameter)
        {
            try
            {
                FillInternalRequest(requestParameter);
            }
            catch (Exception ex)
            {
                responseParameter.Success = false;
                responseParameter.Message = ex.Message;
            }
        }
        protected override void Execute(T requestParameter, R responseParameter)
        {
            var states = CacheManager.Instance.StateList.Where(x => x.CountryId == requestParameter.CountryId).ToList();

            // ToList never returns null, so only the empty case applies. It sets a message and
            // returns without setting Success, which keeps its current value.
            if (states == null || !states.Any())
            {
                responseParameter.Message = "There are no states attached to this country id";
                return;
            }

            // A new list is built on each call, so the response never shares the cached state
            // objects.
            responseParameter.States = new System.Collections.Generic.List<Common.Message.CubeMessages.PayLink.State>();

            foreach (var item in states)
            {
                responseParameter.States.Add(new Common.Message.CubeMessages.PayLink.State
                {
                    StateId = item.Id,
                    StateName = item.Name
                });
            }

            responseParameter.Success = true;
        }
    }
}
