/*
 * Encrypts and decrypts strings with AES-256-GCM through BouncyCastle. encrypt draws a new random
 * 12-byte nonce for each call and puts it in front of the ciphertext. decrypt splits the nonce off
 * again and lets GCM check the 16-byte tag before any text is returned. Each call builds its own
 * cipher and reads the key again, so calls share no state.
 */
using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace SOLRANEX.Security
{
    /// <summary>
    /// AES-256-GCM for UTF-8 text, as base64(nonce(12) || ciphertext || tag(16)),
    /// keyed by the base64 app setting AesGcm256Key (env PAYLINK_AESGCM256_KEY).
    /// </summary>
    public static class AesGcm256
    {
        private const int NonceSize = 12;
        private const int TagSize = 16;

        public static string encrypt(string plainText)
        {
            if (plainText == null)
            {
                throw new ArgumentNullException("plainText");
            }
            // A nonce must not repeat under the same key, so a new random one is drawn for every
            // message.
            byte[] nonce = new byte[NonceSize];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(nonce);
            }
            GcmBlockCipher cipher = CreateCipher(true, nonce);
            byte[] input = Encoding.UTF8.GetBytes(plainText);
            // For encryption, GetOutputSize is the input length plus the 16-byte tag. "hi" (2
            // bytes) gives 12 + 2 + 16 = 30 bytes, which is 40 base64 characters.
            byte[] output = new byte[NonceSize + cipher.GetOutputSize(input.Length)];
            Buffer.BlockCopy(nonce, 0, output, 0, NonceSize);
            // ProcessBytes may hold data back; DoFinal writes the rest plus the tag right after
            // what was already written.
            int length = cipher.ProcessBytes(input, 0, input.Length, output, NonceSize);
            cipher.DoFinal(output, NonceSize + length);
            return Convert.ToBase64String(output);
        }

        public static string decrypt(string cipherText)
        {
            if (cipherText == null)
            {
                throw new ArgumentNullException("cipherText");
            }
            // Invalid base64 throws FormatException, which is not turned into
            // CryptographicException.
            byte[] input = Convert.FromBase64String(cipherText);
            // 28 bytes is the minimum: the nonce plus the tag around an empty plaintext.
            if (input.Length < NonceSize + TagSize)
            {
                throw new CryptographicException("AES-GCM ciphertext is too short.");
            }
            byte[] nonce = new byte[NonceSize];
            Buffer.BlockCopy(input, 0, nonce, 0, NonceSize);
            GcmBlockCipher cipher = CreateCipher(false, nonce);
            // For decryption, GetOutputSize is the remaining bytes minus the 16-byte tag.
            byte[] output = new byte[cipher.GetOutputSize(input.Length - NonceSize)];
            try
            {
                int length = cipher.ProcessBytes(input, NonceSize, input.Length - NonceSize, output, 0);
                // DoFinal checks the tag. A mismatch throws and is rethrown as
                // CryptographicException, so no plaintext is returned.
                length += cipher.DoFinal(output, length);
                return Encoding.UTF8.GetString(output, 0, length);
            }
            catch (InvalidCipherTextException ex)
            {
                throw new CryptographicException("AES-GCM authentication failed.", ex);
            }
        }

        private static GcmBlockCipher CreateCipher(bool forEncryption, byte[] nonce)
        {
            var cipher = new GcmBlockCipher(new AesEngine());
            // The tag length is given in bits (128), and no associated data is authenticated.
            cipher.Init(forEncryption, new AeadParameters(new KeyParameter(GetKey()), TagSize * 8, nonce));
            return cipher;
        }

        private static byte[] GetKey()
        {
            string value = ConfigurationManager.AppSettings["AesGcm256Key"];
            if (string.IsNullOrEmpty(value))
            {
                value = Environment.GetEnvironmentVariable("PAYLINK_AESGCM256_KEY");
            }
            if (string.IsNullOrEmpty(value))
            {
                throw new InvalidOperationException("AesGcm256Key is not configured.");
            }
            // The app setting wins over the environment variable, and the value must decode from
            // base64 to exactly 32 bytes.
            byte[] key = Convert.FromBase64String(value);
            if (key.Length != 32)
            {
                throw new InvalidOperationException("AesGcm256Key must be 32 bytes (base64).");
            }
            return key;
        }
    }
}
