using System.Collections.Generic;

namespace Common.Message.CubeMessages.PayLink
{
    public class GetStaticQRReq : PayLinkRequestBase
    {
    }

    /// <summary>The merchant's static ISO QR and the wallet and mVisa ids it carries.</summary>
    public class GetStaticQRRes : PayLinkResponseBase
    {
        public string MerchantId { get; set; }
        public string MerchantName { get; set; }
        public string TahweelMerchantId { get; set; }
        public string mVisaMerchantId { get; set; }
        public string ISOQR { get; set; }
    }

    /// <summary>An ISO QR to parse, sent as it is or stored in a notification.</summary>
    public class ISOQRParseReq : PayLinkRequestBase
    {
        public string ISOQR { get; set; }
        public long? NotificationId { get; set; }
    }

    public class ISOQRParseRes : PayLinkResponseBase
    {
        public string MName { get; set; }
        public decimal Amount { get; set; }
        public string Currency { get; set; }
        public string CurrencyName { get; set; }
        public string MID { get; set; }
        public string To { get; set; }
        public string ToMessage { get; set; }
        public string OrderId { get; set; }
        public string MerchantId { get; set; }
        public long TxnId { get; set; }
        public List<FeesField> AdditionalDataFields { get; set; }
        public int ReceiverCountryId { get; set; }
    }

    /// <summary>An extra field of a QR payment (tip, fee, mobile, bill...), shown to the payer or filled by them.</summary>
    public class FeesField
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string DataType { get; set; }
        public string SubType { get; set; }
        public string PlaceHolder { get; set; }
        public string PlaceHolderAr { get; set; }
        public bool IsDisplay { get; set; }
        public string Value { get; set; }
        public bool IsDisabled { get; set; }
        public bool IsAmount { get; set; }
        public int MaxLength { get; set; }
        public int MinLength { get; set; }
    }
}

namespace Common.Message.CubeMessages.PayLink
{
    /// <summary>A merchant's mobile number, for its MoMo QR order page.</summary>
    public class MtnQrGeneratorReq : PayLinkRequestBase
    {
        public string MerchantNumber { get; set; }
    }

    public class MtnQrGeneratorRes : PayLinkResponseBase
    {
        public string TerminalID { get; set; }
        public string MerchantId { get; set; }
        public string MerchantName { get; set; }
        public string MomoAccountNumber { get; set; }
        public string MerchantLogo { get; set; }
        public string USSD { get; set; }
        public bool IsAllowCard { get; set; }
        public bool IsAllowMoMo { get; set; }
        public string Url { get; set; }
    }

    /// <summary>The merchant and terminal a QR order page is for, carried encrypted in its link.</summary>
    public class MerchantToken
    {
        public string MID { get; set; }
        public string TID { get; set; }
    }
}
