/*
 * Provides the symmetric and asymmetric building blocks behind SecurityContext. PBKDF2 turns a
 * string into a repeatable 32-byte key. StringCipher uses such keys for AES-256-GCM through
 * BouncyCastle, and also wraps RSA from the .NET provider. Encrypted strings are Base64 of a
 * header, a nonce and the ciphertext with its tag, and decryption relies on that exact layout.
 * Failures are raised as SecurityException carrying a SecurityResponse.Type.
 */
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Encodings;
using System.Security.Cryptography;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System;

namespace GVSecurity
{
    public class PBKDF2
    {
        /// <summary>
        /// Every derivation uses this one salt and 10000 iterations, so the output depends only on
        /// the input string; changing either value changes every derived key and hash.
        /// </summary>
        private static string _salt = "<pbkdf2-salt>";
        private static int _stretchIterations = 10000;

        public static string ToString(string value)
        {
            Rfc2898DeriveBytes k1 = new Rfc2898DeriveBytes(value,Encoding.ASCII.GetBytes(_salt));
            k1.IterationCount = _stretchIterations;
            return Convert.ToBase64String(k1.GetBytes(32));
        }

        public static byte[] ToBytes(string value)
        {
            Rfc2898DeriveBytes k1 = new Rfc2898DeriveBytes(value, Encoding.ASCII.GetBytes(_salt));
            k1.IterationCount = _stretchIterations;
            return k1.GetBytes(32);
        }
    }

    /// <summary>
    /// Result codes returned by SecurityContext and carried by SecurityException.
    /// </summary>
    public class SecurityResponse
    {
        public enum Type
        {
            OK,
            NotEncrypted,
            AlreadyEncrypted,
            EncryptionFailed,
            DecryptionFailed,
            InvalidKey,
            ShareKeyUpdateFailed
        }
    }

    public class StringCipher
    {
        /// <summary>
        /// 38 ASCII characters written in front of every ciphertext and authenticated as GCM
        /// associated data; DecryptString reads back exactly 38 bytes for it.
        /// </summary>
        private string header = "{FFA3B703-64C3-4B3D-98F5-B4FABDF3DA88}";

        /// <summary>
        /// One shared BouncyCastle generator supplies the nonces; messages use 128-bit nonces,
        /// 128-bit tags and 256-bit keys.
        /// </summary>
        private static readonly SecureRandom Random = new SecureRandom();
        public static readonly int NonceBitSize = 128;
        public static readonly int MacBitSize = 128;
        public static readonly int KeyBitSize = 256;

        public string EncryptString(string secretMessage, byte[] key, byte[] nonSecretPayload = null)
        {
            byte[] plainText = Encoding.UTF8.GetBytes(secretMessage);
            return Convert.ToBase64String(EncryptString(plainText, key, nonSecretPayload));
        }

        #region RSA
        public string EncryptStringRSA(string plaintext, string publicKey)
        {
            // Plaintext is encoded as UTF-16 and encrypted with PKCS#1 v1.5 padding, since false
            // selects it over OAEP. With a 2048-bit key at most 245 bytes fit, about 122
            // characters.
            var encodedPlaintext = new UnicodeEncoding().GetBytes(plaintext);

            byte[] ciphertext;
            try
            {
                
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(publicKey);
                    ciphertext = rsa.Encrypt(encodedPlaintext, false);
                }
            }
            catch (CryptographicException)
            {
                return string.Empty;
            }

            return Convert.ToBase64String(ciphertext);
        }

        /// <summary>
        /// The XML key must hold private parameters for Decrypt to work. A wrong key gives an empty
        /// string, while a ciphertext that is not Base64 throws an uncaught FormatException.
        /// </summary>
        public string DecryptStringRSA(string ciphertext, string privateKey)
        {
            byte[] plainTextAsBytes;
            try
            {
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(privateKey);
                    var ciphertextAsBytes = Convert.FromBase64String(ciphertext);
                    plainTextAsBytes = rsa.Decrypt(ciphertextAsBytes, false);
                }
            }
            catch (CryptographicException)
            {
                return string.Empty;
            }

            return new UnicodeEncoding().GetString(plainTextAsBytes);
        }
        #endregion

        /// <summary>
        /// Input that is not Base64, or too short to hold the header and nonce, is reported as
        /// NotEncrypted; the decrypted bytes are read as UTF-8, the same encoding EncryptString
        /// writes.
        /// </summary>
        public string DecryptString(string encryptedMessage, byte[] key, int nonSecretPayloadLength = 0)
        {
            byte[] encryptedMessageAsBytes = null;
            try
            {
                encryptedMessageAsBytes = Convert.FromBase64String(encryptedMessage);
            }
            catch (FormatException)
            {
                throw new SecurityException("Data not encrypted", SecurityResponse.Type.NotEncrypted);
            }
            byte[] plainTextAsBytes = DecryptString(encryptedMessageAsBytes, key, nonSecretPayloadLength);
            return System.Text.Encoding.UTF8.GetString(plainTextAsBytes);
        }

        /// <summary>
        /// Output is the header (38 bytes), then the nonce (16 bytes), then the ciphertext with its
        /// 16-byte tag. A 5-byte message gives 21 cipher bytes and 75 bytes in all, which is 100
        /// Base64 characters.
        /// </summary>
        internal byte[] EncryptString(byte[] secretMessage, byte[] key, byte[] nonSecretPayload = null)
        {
            if (key == null || key.Length != KeyBitSize / 8)
            {
                throw new SecurityException("Key size is invalid", SecurityResponse.Type.InvalidKey);
            }

            // The header always becomes the associated data, whatever nonSecretPayload the caller
            // passes, so every ciphertext starts with the same prefix.
            nonSecretPayload = Encoding.ASCII.GetBytes(header);
            nonSecretPayload = nonSecretPayload ?? new byte[] { };

            var nonce = new byte[NonceBitSize / 8];
            // Each message gets a fresh random nonce; in GCM, reusing a nonce with the same key
            // breaks both secrecy and authentication.
            Random.NextBytes(nonce, 0, nonce.Length);

            var cipher = new GcmBlockCipher(new AesFastEngine());
            var parameters = new AeadParameters(new KeyParameter(key), MacBitSize, nonce, nonSecretPayload);
            cipher.Init(true, parameters);

            var cipherText = new byte[cipher.GetOutputSize(secretMessage.Length)];
            var len = cipher.ProcessBytes(secretMessage, 0, secretMessage.Length, cipherText, 0);
            cipher.DoFinal(cipherText, len);

            using (var combinedStream = new MemoryStream())
            {
                using (var binaryWriter = new BinaryWriter(combinedStream))
                {
                    // BinaryWriter.Write(byte[]) adds no length prefixes, so the reader has to
                    // know the size of each part.
                    binaryWriter.Write(nonSecretPayload);
                    binaryWriter.Write(nonce);
                    binaryWriter.Write(cipherText);
                }
                return combinedStream.ToArray();
            }
        }

        internal byte[] DecryptString(byte[] encryptedMessage, byte[] key, int nonSecretPayloadLength = 0)
        {
            if (key == null || key.Length != KeyBitSize / 8)
            {
                throw new SecurityException("Key size is invalid", SecurityResponse.Type.InvalidKey);
            }

            // Fixed at the header's length, whatever the caller passes, because EncryptString
            // always writes that header.
            nonSecretPayloadLength = header.Length;
            if (encryptedMessage.Length < nonSecretPayloadLength + NonceBitSize / 8)
            {
                throw new SecurityException("Data not encrypted", SecurityResponse.Type.NotEncrypted);
            }

            using (var cipherStream = new MemoryStream(encryptedMessage))
            using (var cipherReader = new BinaryReader(cipherStream))
            {
                var nonSecretPayload = cipherReader.ReadBytes(nonSecretPayloadLength);
                var nonce = cipherReader.ReadBytes(NonceBitSize / 8);
                var cipher = new GcmBlockCipher(new AesFastEngine());
                var parameters = new AeadParameters(new KeyParameter(key), MacBitSize, nonce, nonSecretPayload);
                cipher.Init(false, parameters);
                // Whatever follows the header and nonce is ciphertext plus tag; GetOutputSize
                // subtracts the 16 tag bytes to size the plaintext.
                var cipherText = cipherReader.ReadBytes(encryptedMessage.Length - nonSecretPayloadLength - nonce.Length);
                var plainText = new byte[cipher.GetOutputSize(cipherText.Length)];
                try
                {
                    var len = cipher.ProcessBytes(cipherText, 0, cipherText.Length, plainText, 0);
                    cipher.DoFinal(plainText, len);
                }
                catch (InvalidCipherTextException)
                {
                    // A tag mismatch, whether from a wrong key or from altered data including the
                    // header, is reported as NotEncrypted.
                    throw new SecurityException("Data not encrypted", SecurityResponse.Type.NotEncrypted);
                }
                return plainText;
            }
        }
    }
}
