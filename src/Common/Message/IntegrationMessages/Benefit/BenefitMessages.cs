namespace Common.Message.IntegrationMessages.Benefit
{
    /// <summary>A BENEFIT payment initiation: amount, currency, the merchant's track id, where the payer returns, and user fields.</summary>
    public class BenefitPayReq : ExternalRequestBase
    {
        public string action { get; set; }
        public string amt { get; set; }
        public string currencycode { get; set; }
        public string trackId { get; set; }
        public string responseURL { get; set; }
        public string errorURL { get; set; }
        public string udf1 { get; set; }
        public string udf2 { get; set; }
        public string udf3 { get; set; }
        public string udf4 { get; set; }
    }

    /// <summary>The BENEFIT gateway's answer; status "1" means the payment page in result is ready.</summary>
    public class BenefitPayRes : ExternalResponseBase
    {
        public string status { get; set; }
        public string result { get; set; }
        public string error { get; set; }
        public string errorText { get; set; }
        public string Exception { get; set; }

        public string GetStatus()
        {
            return status;
        }
    }
}
