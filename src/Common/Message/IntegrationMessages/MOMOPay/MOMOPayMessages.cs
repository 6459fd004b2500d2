namespace Common.Message.IntegrationMessages.MOMOPay
{
    /// <summary>What the MTN MoMo API answered: its HTTP status and body.</summary>
    public class MOMOPayExternalRes : ExternalResponseBase
    {
        public int ResponseCode { get; set; }
        public string ResponseStr { get; set; }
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
