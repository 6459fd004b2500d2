using Framework.Manager;
using System.Linq;

namespace Framework.Core
{
    public static class CurrencyManagement
    {
        /// <summary>The number of decimal places of the currency with this numeric code.</summary>
        public static int GetDecimalFraction(int? currencyId)
        {
            return CacheManager.Instance.CurrencyList.FirstOrDefault(c => c.Id == currencyId)?.DecimalPlace ?? 2;
        }
    }
}
