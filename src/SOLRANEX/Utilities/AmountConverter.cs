using System;

namespace SOLRANEX.Utilities
{
    public static class AmountConverter
    {
        /// <summary>An amount in minor units (piasters) as major units: 12345 with two decimals is 123.45.</summary>
        public static decimal ConvertFromPiaster(decimal? amount, int decimalFraction)
        {
            return amount.GetValueOrDefault() / (decimal)Math.Pow(10, decimalFraction);
        }

        /// <summary>An amount in major units as minor units (piasters): 123.45 with two decimals is 12345.</summary>
        public static long ConvertToPiaster(decimal? amount, int decimalFraction)
        {
            return (long)Math.Round(amount.GetValueOrDefault() * (decimal)Math.Pow(10, decimalFraction));
        }

        /// <summary>As ConvertToPiaster; no amount is 0.</summary>
        public static long ConvertToLongPiaster(decimal? amount, int decimalFraction)
        {
            return ConvertToPiaster(amount, decimalFraction);
        }

        /// <summary>The amount rounded up to the given number of decimals: 10.001 with two decimals is 10.01.</summary>
        public static decimal RoundUp(decimal amount, int decimals)
        {
            decimal factor = (decimal)Math.Pow(10, decimals);
            return Math.Ceiling(amount * factor) / factor;
        }

        /// <summary>The amount rounded to the given number of decimals.</summary>
        public static decimal FormatToDecimalAmount(decimal amount, int decimals)
        {
            return Math.Round(amount, decimals);
        }
    }
}
