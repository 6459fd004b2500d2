/*
 * Decrypt decodes the base64, gets a TripleDES instance set up by Create and runs its decryptor
 * over the whole input as one final block, disposing both afterwards.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace SOLRANEX.Security
{
    /// <summary>
    /// TripleDES (ECB, PKCS7) decryption of base64 into UTF-8 text; with useHashing the key is MD5(UTF-8 key).
    /// </summary>
    public static class _3DesEncryption
    {
        public static string Decrypt(string cipherString, string key, bool useHashing)
        {
            byte[] input = Convert.FromBase64String(cipherString);
            using (TripleDES tdes = Create(key, useHashing))
            using (ICryptoTransform transform = tdes.CreateDecryptor())
            {
                return Encoding.UTF8.GetString(transform.TransformFinalBlock(input, 0, input.Length));
            }
        }

        private static TripleDES Create(string key, bool useHashing)
        {
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            if (useHashing)
            {
                using (MD5 md5 = MD5.Create())
                {
                    keyBytes = md5.ComputeHash(keyBytes);
                }
            }
            TripleDES tdes = TripleDES.Create();
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;
            // Setting Key throws unless the bytes come to 16 or 24. With useHashing the MD5 digest
            // is always 16 bytes, so any key text works. Without it, the UTF-8 key text must be
            // exactly one of those lengths.
            tdes.Key = keyBytes;
            return tdes;
        }
    }
}
