/*
 * Handles country and state lookups. GetCountryListReq, a PayLinkRequestBase with an Id, returns
 * CountryData rows with ISO code, name and phone code. GetCountryStateReq carries no base fields
 * and returns State rows.
 */
using System.Collections.Generic;

namespace Common.Message.CubeMessages.PayLink
{
    public class GetCountryListReq : PayLinkRequestBase
    {
        public int Id { get; set; }
    }

    public class GetCountryListRes : PayLinkResponseBase
    {
        public List<CountryData> CountryList { get; set; }
    }

    public class CountryData
    {
        public int Id { get; set; }
        public string Iso { get; set; }
        public string Name { get; set; }
        public string PhoneCode { get; set; }
    }

    public class GetCountryStateReq
    {
        /// <summary>
        /// Nullable, so a request may leave the country unset.
        /// </summary>
        public int? CountryId { get; set; }
    }

    public class GetCountryStateRes : PayLinkResponseBase
    {
        public List<State> States { get; set; }
    }

    public class State
    {
        public int StateId { get; set; }
        public string StateName { get; set; }
    }
}
