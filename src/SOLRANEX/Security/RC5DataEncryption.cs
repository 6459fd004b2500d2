/*
 * Encrypts and decrypts strings with RC5-32/12 in CBC mode through BouncyCastle. EncryptData draws
 * a random 8-byte IV, pads with PKCS7 and puts the IV in front of the ciphertext. DecryptData
 * checks the length, splits the IV off and strips the padding. Null or empty strings pass through
 * unchanged, and the key is read again for every cipher built.
 */
using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;

namespace SOLRANEX.Security
{
    /// <summary>
    /// RC5-32/12 in CBC mode with PKCS7 padding for UTF-8 text, as base64(iv(8) || ciphertext),
    /// keyed by the app setting RC5Key (env PAYLINK_RC5_KEY).
    /// </summary>
    public static class RC5DataEncryption
    {
        /// <summary>
        /// RC5-32 works on 64-bit blocks, so the block and the IV are both 8 bytes.
        /// </summary>
        private const int BlockSize = 8;
        private const int Rounds = 12;

        public static string EncryptData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return data;
            }
            // A new random IV per call means the same text encrypts differently each time.
            byte[] iv = new byte[BlockSize];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(iv);
            }
            byte[] input = Encoding.UTF8.GetBytes(data);
            PaddedBufferedBlockCipher cipher = CreateCipher(true, iv);
            // PKCS7 always adds 1 to 8 bytes up to the next multiple of 8. A 5-byte input gives 8
            // bytes and an 8-byte input gives 16, plus the 8-byte IV in front.
            byte[] output = new byte[BlockSize + cipher.GetOutputSize(input.Length)];
            Buffer.BlockCopy(iv, 0, output, 0, BlockSize);
            int length = cipher.ProcessBytes(input, 0, input.Length, output, BlockSize);
            length += cipher.DoFinal(output, BlockSize + length);
            // Only the bytes actually written are encoded.
            return Convert.ToBase64String(output, 0, BlockSize + length);
        }

        public static string DecryptData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return data;
            }
            byte[] input = Convert.FromBase64String(data);
            // The data must hold the IV plus at least one block and be block-aligned. A length of
            // 16 passes; 20 or 8 is rejected.
            if (input.Length < 2 * BlockSize || input.Length % BlockSize != 0)
            {
                throw new CryptographicException("RC5 ciphertext has an invalid length.");
            }
            byte[] iv = new byte[BlockSize];
            Buffer.BlockCopy(input, 0, iv, 0, BlockSize);
            PaddedBufferedBlockCipher cipher = CreateCipher(false, iv);
            // This size is an upper bound; DoFinal removes the padding and the real length is used
            // below.
            byte[] output = new byte[cipher.GetOutputSize(input.Length - BlockSize)];
            try
            {
                int length = cipher.ProcessBytes(input, BlockSize, input.Length - BlockSize, output, 0);
                // Bad padding, for example from a wrong key or damaged data, throws and is
                // rethrown as CryptographicException.
                length += cipher.DoFinal(output, length);
                return Encoding.UTF8.GetString(output, 0, length);
            }
            catch (InvalidCipherTextException ex)
            {
                throw new CryptographicException("RC5 decryption failed.", ex);
            }
        }

        private static PaddedBufferedBlockCipher CreateCipher(bool forEncryption, byte[] iv)
        {
            var cipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(new RC532Engine()), new Pkcs7Padding());
            // The key bytes and 12 rounds go into RC5Parameters, and the IV is added for CBC.
            cipher.Init(forEncryption, new ParametersWithIV(new RC5Parameters(GetKey(), Rounds), iv));
            return cipher;
        }

        private static byte[] GetKey()
        {
            string value = ConfigurationManager.AppSettings["RC5Key"];
            if (string.IsNullOrEmpty(value))
            {
                value = Environment.GetEnvironmentVariable("PAYLINK_RC5_KEY");
            }
            if (string.IsNullOrEmpty(value))
            {
                throw new InvalidOperationException("RC5Key is not configured.");
            }
            // The key is the raw UTF-8 bytes of the setting.
            return Encoding.UTF8.GetBytes(value);
        }
    }
}
