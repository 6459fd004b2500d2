namespace Common.Message.IntegrationMessages.Samsung
{
    /// <summary>A Samsung Pay web-checkout transaction; callback is where the wallet returns the payment.</summary>
    public class CreateTransactionReq : ExternalRequestBase
    {
        public string callback { get; set; }
        public string serviceId { get; set; }
        public string orderNumber { get; set; }
        public string merchantName { get; set; }
        public string merchantReference { get; set; }
        public string currency { get; set; }
        public decimal total { get; set; }
    }

    /// <summary>Samsung Pay's reply as it came: Response is its JSON body.</summary>
    public class SharedRes : ExternalResponseBase
    {
        public string Response { get; set; }
    }

    /// <summary>resultCode "0" and resultMessage "SUCCESS" when the transaction was created; id and href name it.</summary>
    public class CreateTransactionRes
    {
        public string resultCode { get; set; }
        public string resultMessage { get; set; }
        public string id { get; set; }
        public string href { get; set; }
    }
}
