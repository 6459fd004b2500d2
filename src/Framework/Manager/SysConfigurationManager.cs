using Common.Constants;
using Common.DbPropertyLayer;
using System.Collections.Generic;
using System.Linq;

namespace Framework.Manager
{
    /// <summary>System configuration parameters; a bank's own value overrides the general one.</summary>
    public static class SysConfigurationManager
    {
        public static string GetConfParameterValue(string name, long? bankId = null)
        {
            return GetConfParameter(name, bankId)?.Value;
        }

        public static bool GetConfParamBool(string name, long? bankId = null)
        {
            bool value;
            return bool.TryParse(GetConfParameterValue(name, bankId), out value) && value;
        }

        /// <summary>The bank's default currency; ParamValue is its numeric code.</summary>
        public static SysConfiguration GetDefaultCurrency(long bankId)
        {
            return GetConfParameter(ConfParameterConstants.DefaultCurrency, bankId);
        }

        /// <summary>Whether the bank takes several (partial) refunds of one transaction.</summary>
        public static bool EnableMultiRefundTransactionPerBank(int bankId)
        {
            return GetConfParamBool(ConfParameterConstants.EnableMultiRefundTransactionPerBank, bankId);
        }

        /// <summary>The parameters as they apply to the bank: its own values and the general ones it does not override.</summary>
        public static List<SysConfiguration> GetConfParametersByBank(long bankId)
        {
            return CacheManager.Instance.SysConfigurationList.Select(p => p.Name).Distinct().Select(name => GetConfParameter(name, bankId)).ToList();
        }

        private static SysConfiguration GetConfParameter(string name, long? bankId)
        {
            var parameters = CacheManager.Instance.SysConfigurationList.Where(p => p.Name == name).ToList();
            return parameters.FirstOrDefault(p => bankId != null && p.BankId == bankId)
                ?? parameters.FirstOrDefault(p => p.BankId == null);
        }
    }
}
