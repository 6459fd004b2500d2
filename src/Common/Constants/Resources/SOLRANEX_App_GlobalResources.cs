using System;
using System.Configuration;

namespace Common.Constants.Resources
{
    /// <summary>Application-wide settings, read from the appSettings of Web.config.</summary>
    public static class SOLRANEX_App_GlobalResources
    {
        /// <summary>
        /// The environment the service runs in: a name of the EnvironmentName enum, given as the enum
        /// writes it, so that names of one value (Production, PROD) compare equal.
        /// </summary>
        public static string EnvironmentName
        {
            get
            {
                Constants.EnvironmentName name;
                string setting = ConfigurationManager.AppSettings["EnvironmentName"];
                return Enum.TryParse(setting, out name) ? name.ToString() : setting ?? Constants.EnvironmentName.Production.ToString();
            }
        }

        /// <summary>"true" where the service runs for Libya (its domestic card host speaks the LYWD format).</summary>
        public static string IsLibya
        {
            get { return ConfigurationManager.AppSettings["IsLibya"] ?? "false"; }
        }
    }

    /// <summary>The display names of the transaction channels.</summary>
    public class TransactionChannelResource
    {
    }
}
