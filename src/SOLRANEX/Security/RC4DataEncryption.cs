/*
 * Transforms strings with RC4 through BouncyCastle. RC4 XORs data with a keystream, so the same
 * Process step both encrypts and decrypts. Null or empty strings are returned unchanged. Every
 * call restarts the keystream from the key, so DecryptData needs nothing kept from EncryptData.
 */
using System;
using System.Configuration;
using System.Text;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace SOLRANEX.Security
{
    /// <summary>
    /// RC4 for UTF-8 text as base64, keyed by the app setting RC4Key (env PAYLINK_RC4_KEY).
    /// </summary>
    public static class RC4DataEncryption
    {
        public static string EncryptData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return data;
            }
            return Convert.ToBase64String(Process(Encoding.UTF8.GetBytes(data)));
        }

        public static string DecryptData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return data;
            }
            return Encoding.UTF8.GetString(Process(Convert.FromBase64String(data)));
        }

        private static byte[] Process(byte[] input)
        {
            var engine = new RC4Engine();
            // The direction flag makes no difference for RC4, because XOR with the same keystream
            // undoes itself.
            engine.Init(true, new KeyParameter(GetKey()));
            // Output is always the same length as the input.
            byte[] output = new byte[input.Length];
            engine.ProcessBytes(input, 0, input.Length, output, 0);
            return output;
        }

        private static byte[] GetKey()
        {
            string value = ConfigurationManager.AppSettings["RC4Key"];
            if (string.IsNullOrEmpty(value))
            {
                value = Environment.GetEnvironmentVariable("PAYLINK_RC4_KEY");
            }
            if (string.IsNullOrEmpty(value))
            {
                throw new InvalidOperationException("RC4Key is not configured.");
            }
            // The key is the raw UTF-8 bytes of the setting, not base64-decoded as in AesGcm256.
            return Encoding.UTF8.GetBytes(value);
        }
    }
}
