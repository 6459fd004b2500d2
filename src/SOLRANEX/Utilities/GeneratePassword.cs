/*
 * Builds a password from cryptographically random digits, keeping each digit only the first time
 * it comes up.
 */
using System.Security.Cryptography;
using System.Text;

namespace SOLRANEX.Utilities
{
    public static class GeneratePassword
    {
        /// <summary>A random numeric password of the given length in which no digit repeats.</summary>
        public static string GeneratePasswordWithNotRepeat(int length)
        {
            var password = new StringBuilder();
            var buffer = new byte[1];
            using (var rng = RandomNumberGenerator.Create())
            {
                while (password.Length < length)
                {
                    rng.GetBytes(buffer);
                    // Bytes 250 to 255 are dropped so the 250 kept values fall evenly on the ten
                    // digits, 25 each.
                    if (buffer[0] >= 250)
                    {
                        continue;
                    }
                    char digit = (char)('0' + buffer[0] % 10);
                    // A repeated digit is drawn again, so length must be 10 or less for the loop
                    // to end.
                    if (password.ToString().IndexOf(digit) < 0)
                    {
                        password.Append(digit);
                    }
                }
            }
            return password.ToString();
        }
    }
}
