using Framework.Manager;
using System.Linq;

namespace Framework.Core
{
    public static class CurrencyHelper
    {
        /// <summary>The code (e.g. EGP) of the currency with this numeric id; the id itself when it is unknown.</summary>
        public static string GetCurrency(string currencyId)
        {
            return CacheManager.Instance.CurrencyList.FirstOrDefault(c => c.Id.ToString() == currencyId)?.Code ?? currencyId;
        }
    }
}
