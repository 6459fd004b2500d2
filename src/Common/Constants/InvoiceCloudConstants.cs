namespace Common.Constants
{
    /// <summary>The calls of the invoice cloud; each is posted to {InvoiceCloudUrl}/{name}.</summary>
    public enum InvoiceCloudCommunicatorServices
    {
        InitiateOrder,
        OrderDetailsInqExternal,
        OrderDetailsInquriy,
        GetOrderStatus,
        CancelInvoiceOrder,
        ConfirmPaymentOrder,
        GetLastOrder,
        SearchOrdersEx,
        SearchOrderPaymentsEx,
        PayOnDeliveryVerifyTempCode,
        SendMobilePayOTP,
        CheckMobilePayOTP,
        BillersInq,
        FetchInvoice,
        PayInvoice,
        GetMerchantInvoiceBalance,
        FetchLocalInvoice,
        GenerateMerchantCashMWOTP,
        GenerateMerchantCashMWOTPMail
    }

    public static class InvoiceCloudCommunicatorConstants
    {
        /// <summary>The key of the hmac that signs the calls to the invoice cloud.</summary>
        public const string INVSecretKey = "INVC_SECRET_KEY_PLACEHOLDER";
        public const string TxnDateTime = "TxnDateTime";
        public const string TerminalId = "TerminalId";
        public const string MerchantId = "MerchantId";
        public const string OrderId = "OrderId";
    }

    public static class InvoiceCloudCommunicatorErrorsConstants
    {
        public const string InvalidInitiateOrderTerminalId = "The terminal does not belong to the merchant";
        public const string MerchantIsInactive = "The merchant is inactive";
        public const string TerminalIsInactive = "The terminal is inactive";
        public const string InvalidInitiateOrderCurrency = "Invalid currency";
        public const string InvalidInitiateOrderRequest = "No payment method is open to this terminal";
        public const string InvalidFetchOrderDetailsPoid = "POID";
        public const string InvalidConfirmPaymentReferenceNumber = "PaymentRefNumber";
        public const string InvalidConfirmPaymentOrderId = "OrderId";
        public const string InvalidConfirmPaymentOrderYallaCode = "YallaCode";
        public const string InvalidCustomerAccountId = "CustomerId";
        public const string InvalidAmount = "Amount";
        public const string InvalidSessionId = "SessionId";
    }

    /// <summary>The statuses of merchants and terminals.</summary>
    public enum MerchantStatusLookUp
    {
        Active = 0
    }

    /// <summary>How a payment-link order may be paid: card and wallet, wallet only, or card only.</summary>
    public enum PaymentMethodLookUp
    {
        PayLink = 1,
        CardPayLink = 2,
        TahweelPayLink = 3
    }

    /// <summary>The payment status of an invoice-cloud order.</summary>
    public enum OrderPaymentStatus
    {
        Cancelled = 3
    }

    /// <summary>The TxnTypeId of a stored transaction.</summary>
    public enum TransactionTypeLookup
    {
        XProcess = 40,
        CashPayment = 41,
        Cash = 39,
    }

    /// <summary>The response code of a stored transaction; 0 is approved.</summary>
    public enum ResponseCode
    {
        SUCCESSFUL_TRANSACTION = 0
    }
}
