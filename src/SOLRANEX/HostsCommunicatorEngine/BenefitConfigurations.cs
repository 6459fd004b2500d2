namespace SOLRANEX.HostsCommunicatorEngine
{
    /// <summary>The merchant's BENEFIT tranportal credentials, decrypted, for one call.</summary>
    public class BenefitConfigurations
    {
        public string TranportalID { get; set; }
        public string TranportalPassword { get; set; }
        public string ResourceKey { get; set; }
        public string URL { get; set; }
        public string IV { get; set; }
    }
}
