using System.Linq;

namespace Framework.Manager
{
    /// <summary>System configuration parameters; a bank's own value overrides the general one.</summary>
    public static class SysConfigurationManager
    {
        public static string GetConfParameterValue(string name, long? bankId = null)
        {
            var parameters = CacheManager.Instance.SysConfigurationList.Where(p => p.Name == name).ToList();
            var parameter = parameters.FirstOrDefault(p => bankId != null && p.BankId == bankId)
                ?? parameters.FirstOrDefault(p => p.BankId == null);
            return parameter?.Value;
        }
    }
}
