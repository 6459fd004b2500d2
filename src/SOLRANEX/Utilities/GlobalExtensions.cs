namespace SOLRANEX.Utilities
{
    public static class GlobalExtensions
    {
        /// <summary>Adds a number to a dictionary of texts as its text (so a collection initializer takes it).</summary>
        public static void Add(this System.Collections.Generic.Dictionary<string, string> dictionary, string key, int value)
        {
            dictionary.Add(key, value.ToString());
        }

        /// <summary>A card number with all but its first six and last four digits hidden.</summary>
        public static string MaskCard(this string pan)
        {
            if (pan == null || pan.Length < 11)
            {
                return pan;
            }
            return pan.Substring(0, 6) + new string('*', pan.Length - 10) + pan.Substring(pan.Length - 4);
        }

        /// <summary>The text cut or padded with blanks to exactly this length.</summary>
        public static string PadRightExact(this string text, int length)
        {
            text = text ?? string.Empty;
            return text.Length > length ? text.Substring(0, length) : text.PadRight(length);
        }
    }
}
