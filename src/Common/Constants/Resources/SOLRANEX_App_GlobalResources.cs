using System.Configuration;

namespace Common.Constants.Resources
{
    /// <summary>Application-wide settings, read from the appSettings of Web.config.</summary>
    public static class SOLRANEX_App_GlobalResources
    {
        /// <summary>The environment the service runs in: a name of the EnvironmentName enum.</summary>
        public static string EnvironmentName
        {
            get { return ConfigurationManager.AppSettings["EnvironmentName"] ?? Constants.EnvironmentName.Production.ToString(); }
        }
    }

    /// <summary>The display names of the transaction channels.</summary>
    public class TransactionChannelResource
    {
    }
}
