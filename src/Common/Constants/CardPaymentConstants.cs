namespace Common.Constants
{
    /// <summary>The 3-D Secure gateway a result comes from; IPG is the Meeza gateway and VPC the gateway that answers with a PaRes.</summary>
    public enum ThreeDSGatewayType
    {
        None = 0,
        MPGS = 1,
        VPC = 1,
        MiGS = 2,
        Meeza = 3,
        IPG = 3,
        CyberSourceSamsung = 4
    }

    public enum TrxnTypeMethodEnum
    {
        PayLink = 1
    }

    /// <summary>The kinds of card transactions stored in Transaction.TxnTypeId.</summary>
    public enum CardTransactionType
    {
        Purchase = 1,
        Capture = 3,
        Authorization = 4
    }

    /// <summary>The calls the 3-D Secure server takes; each is posted to {ThreeDSServerUrl}/{name}.</summary>
    public enum ThreeDSServerCommunicatorActions
    {
        CreateThreeDSTxn,
        GetThreeDSTxn,
        Check3DS,
        Process3DS
    }

    /// <summary>The fields of the Meeza (NPS) gateway that its SecureHash signs.</summary>
    public static class NPSConstants
    {
        public const string nps_MerchantName = "MerchantName";
        public const string nps_Currency = "Currency";
        public const string nps_CardNumber = "CardNumber";
        public const string nps_Amount = "Amount";
        public const string nps_ClientId = "ClientId";
    }

    public static class MPGSConstants
    {
        public const string MerchantNotMPGS = "The merchant has no MPGS account";
    }
}
