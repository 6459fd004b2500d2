using System.Net;

namespace Common.Message.IntegrationMessages.MOMOPay
{
    /// <summary>What the MTN MoMo API answered: its HTTP status and body.</summary>
    public class MOMOPayExternalRes : ExternalResponseBase
    {
        public HttpStatusCode ResponseCode { get; set; }
        public string ResponseStr { get; set; }
    }

    /// <summary>An MTN MoMo disbursement transfer to the payee's wallet; the amount in major units.</summary>
    public class TransferReq : ExternalRequestBase
    {
        public string amount { get; set; }
        public string currency { get; set; }
        public string externalId { get; set; }
        public Payer payee { get; set; }
        public string payerMessage { get; set; }
        public string payeeNote { get; set; }
    }

    /// <summary>An MTN MoMo refund of (part of) the request to pay referenceIdToRefund; the amount in major units.</summary>
    public class MOMOPayRefundReq : ExternalRequestBase
    {
        public string amount { get; set; }
        public string currency { get; set; }
        public string externalId { get; set; }
        public string payerMessage { get; set; }
        public string payeeNote { get; set; }
        public string referenceIdToRefund { get; set; }
    }

    /// <summary>A MoMo party: partyIdType MSISDN and the mobile number.</summary>
    public class Payer
    {
        public string partyIdType { get; set; }
        public string partyId { get; set; }
    }

    /// <summary>The MTN MoMo user-info of a wallet holder.</summary>
    public class oauth2V1UserinfoRes
    {
        public string sub { get; set; }
        public string name { get; set; }
        public string given_name { get; set; }
        public string family_name { get; set; }
        public string birthdate { get; set; }
        public string locale { get; set; }
        public string gender { get; set; }
        public string status { get; set; }
    }
}
