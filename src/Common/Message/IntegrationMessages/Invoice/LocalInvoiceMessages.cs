namespace Common.Message.IntegrationMessages.Invoice
{
    /// <summary>Asks the invoice cloud to send the merchant an OTP for taking this cash amount.</summary>
    public class GenerateMerchantCashOTPExReq : ExternalRequestBase
    {
        public long MerchantId { get; set; }
        public decimal Amount { get; set; }
    }

    public class GenerateMerchantCashOTPExRes : InvoiceCloudResBase
    {
    }
}
