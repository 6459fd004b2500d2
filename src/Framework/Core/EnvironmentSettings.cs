using System.Configuration;

namespace Framework.Core
{
    /// <summary>Settings of the installation (web/Web.config appSettings).</summary>
    public static class EnvironmentSettings
    {
        /// <summary>The transaction type of a loyalty-points payment.</summary>
        public static int RenmetecTouchPointTrxType
        {
            get { return int.Parse(ConfigurationManager.AppSettings["RenmetecTouchPointTrxType"]); }
        }

        /// <summary>The points host's call that starts a redemption and sends its OTP.</summary>
        public static string RenmetecTouchPointPaymentInitiationTrxType
        {
            get { return ConfigurationManager.AppSettings["RenmetecTouchPointPaymentInitiationTrxType"]; }
        }

        /// <summary>The decimal places of stored amounts: reports divide them by 10 to this power.</summary>
        public static int AmountRoundingPrecision
        {
            get { return int.Parse(ConfigurationManager.AppSettings["AmountRoundingPrecision"] ?? "2"); }
        }
    }
}
