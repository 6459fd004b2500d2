/*
 * Returns country data from CacheManager's in-memory country list, either the single country whose
 * Id matches the request or the whole list. Each entry is copied into a CountryData holding only
 * Id, Iso, Name and PhoneCode. ValidateRequest requires DateTimeLocalTrxn, BeforeExecute runs the
 * replay check on the terminal id and that time, and ExecuteInternal then builds the list. The
 * operation is marked AllowAnonymous.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using Framework.Manager;
using SOLRANEX.DBHelper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>
    /// Class Name: FetchCountryListService
    /// Purpose: This class is used to get the list of all countries
    /// </summary>
    public class FetchCountryListService : FetchCountryListService<GetCountryListReq, GetCountryListRes>
    {
    }

    public class FetchCountryListService<T, R> : PayLinkOperationBase<T, R> where T : GetCountryListReq, new() where R : GetCountryListRes, new()
    {
        public override bool AllowAnonymous
        {
            get
            {
                return true;
            }
        }

        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            // Any positive Id selects the single-country lookup; zero or a negative Id returns the
            // full list.
            if(requestParameter.Id > 0)
            {
                var country = CacheManager.Instance.CountryList.FirstOrDefault(s => s.Id == requestParameter.Id);
                // An unknown Id leaves CountryList unassigned, and the response is still marked
                // successful.
                if(country != null)
                {
                    responseParameter.CountryList = new List<CountryData>();
                    CountryData countryData = new CountryData();
                    countryData.Id = country.Id;
                    countryData.Iso = country.Iso;
                    countryData.Name= country.Name;
                    countryData.PhoneCode = country.PhoneCode;
                    responseParameter.CountryList.Add(countryData);
                }
            }
            else
            {
                List<Country> countryList = CacheManager.Instance.CountryList;
                // A null or empty cache also leaves CountryList unassigned.
                if (countryList != null && countryList.Any())
                {
                    responseParameter.CountryList = new List<CountryData>();
                    foreach (var country in countryList)
                    {
                        CountryData countryData = new CountryData();
                        countryData.Id = country.Id;
                        countryData.Iso = country.Iso;
                        countryData.Name = country.Name;
                        countryData.PhoneCode = country.PhoneCode;
                        responseParameter.CountryList.Add(countryData);
                    }
                }
            }
            
            // Set in every branch, so success does not mean any country was found.
            responseParameter.Success = true;
        }

        protected override void BeforeExecute(T requestParameter, R responseParameter)
        {
            //check the replay of the request
            ValidateRequestReplay(requestParameter.TerminalId, requestParameter.DateTimeLocalTrxn, CurrCommunicationLog);
        }

        /// <summary>
        /// Adds missing field names to the inherited errors collection and throws one exception
        /// listing them. For example, a blank DateTimeLocalTrxn produces RequestFieldsRequiredError
        /// formatted with that field's name.
        /// </summary>
        protected override void ValidateRequest(T requestParameter)
        {
            if (string.IsNullOrWhiteSpace(requestParameter.DateTimeLocalTrxn))
            {
                errors.Add(MwServerConstants.DateTimeLocalTrxn);
            }

            if (errors.Any())
            {
                //throw an exception indicating which fields are empty/ wrong
                var errorMessage = new System.Text.StringBuilder();
                foreach (var error in errors)
                {
                    errorMessage.Append("," + error);
                }
                // Each name was appended with a leading comma, so trimming the ends leaves a clean
                // comma-separated list.
                throw new SOLRANEXSystemException(String.Format(MwServerConstants.RequestFieldsRequiredError, errorMessage.ToString().Trim(',')));
            }
        }
    }
}
