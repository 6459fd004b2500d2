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

        /// <summary>The currency's Arabic name for Arabic, its code otherwise.</summary>
        public static string GetCurrency(string currencyId, Common.Constants.CUBELang language)
        {
            var currency = CacheManager.Instance.CurrencyList.FirstOrDefault(c => c.Id.ToString() == currencyId);
            return language == Common.Constants.CUBELang.ar && !string.IsNullOrWhiteSpace(currency?.DescriptionAr) ? currency.DescriptionAr : GetCurrency(currencyId);
        }
    }
}
