/*
 * Acts as the single shared entry point for the library's security operations. Password checks and
 * hashing go to PasswordUtils and PBKDF2, string encryption goes to StringCipher, and file
 * encryption goes to SecureFile. Keys form a chain: a password-derived key protects an RSA private
 * key, that private key unwraps a folder or master key sent under the public key, and the folder
 * key then decrypts files. One lazily created AES object is reused by every call to
 * GenerateAESKey.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Security.Principal;
using Utils;
using System.Linq;

namespace GVSecurity
{
    /// <summary>
    /// Construction is private, so all callers share the one instance from Instance, including the
    /// AES object behind GenerateAESKey.
    /// </summary>
    public class SecurityContext
    {
        public static SecurityContext Instance { get { return lazy.Value; } }
        private SecurityContext() { }

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode creates the instance once, even if several threads ask
        /// for it at the same time.
        /// </summary>
        private static readonly Lazy<SecurityContext>
            lazy =
                new Lazy<SecurityContext>
                (() => new SecurityContext());

        public PasswordUtils.Status ValaidatePassword(string rhs, string lhs)
        {
            var passwordUtils = new PasswordUtils();
            return passwordUtils.ValaidatePassword(rhs, lhs);
        }

        public PwnedStatus HaveIBeenPwned(string password)
        {
            // Passwords shorter than PasswordUtils.MinPasswordLen are answered with TooShort and
            // are never passed to PasswordUtils.HaveIBeenPwned.
            if (password.Length >= PasswordUtils.MinPasswordLen)
            {
                return PasswordUtils.HaveIBeenPwned(password);
            }

            return PwnedStatus.TooShort;
        }

        public PasswordUtils.ePasswordStrength PasswordStrength(string password)
        {
            return PasswordUtils.Strength(password);
        }

        public PasswordUtils.ePasswordStrength MasterKeyStrength(string password)
        {
            return PasswordUtils.MasterKeyStrength(password);
        }

        /// <summary>
        /// Both hashes use PBKDF2's one fixed salt, so the same password always gives the same 32
        /// bytes; PasswordHash returns them Base64-encoded and PasswordAsHashedBytes returns them
        /// raw.
        /// </summary>
        public string PasswordHash(string password)
        {
            return PBKDF2.ToString(password);
        }

        public byte[] PasswordAsHashedBytes(string password)
        {
            return PBKDF2.ToBytes(password);
        }

        public string GetFileHash(string fileName)
        {
            // HashAlgorithm.Create() returns the framework's configured default algorithm; the
            // file is opened read-only, and a missing file throws before any hashing starts.
            var hash = HashAlgorithm.Create();
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                return Convert.ToBase64String(hash.ComputeHash(fs));
            }
        }

        public string EncryptString(string plaintext, Password password)
        {
            var crypto = new StringCipher();

            // The key is whatever ToPBKDF2_Bytes returns; StringCipher throws InvalidKey unless it
            // is exactly 32 bytes long.
            return crypto.EncryptString(plaintext, password.ToPBKDF2_Bytes());
        }

        public string CreateFolderEncryptionKey(Password masterKey, out string folderKey)
        {
            // The caller gets the plaintext folder key through folderKey, and the same key
            // encrypted under masterKey as the return value.
            folderKey = GenerateAESKey();
            var folderEncryptionKey = EncryptString(folderKey, masterKey);

            return folderEncryptionKey;
        }

        public string EncryptStringRSA(string plaintext, string pk)
        {
            var crypto = new StringCipher();

            return crypto.EncryptStringRSA(plaintext, pk);
        }

        /// <summary>
        /// Like EncryptStringRSA, a CryptographicException inside StringCipher comes back as an
        /// empty string, so a wrong key shows up as empty output rather than an exception.
        /// </summary>
        public string DecryptStringRSA(string ciphertext, string pk)
        {
            var crypto = new StringCipher();

            return crypto.DecryptStringRSA(ciphertext, pk);
        }

        public string DecryptString(string ciphertext, Password password)
        {
            var crypto = new StringCipher();

            return crypto.DecryptString(ciphertext, password.ToPBKDF2_Bytes());
        }

        /// <summary>
        /// The steps must run in this order: the stored private key is first decrypted with the
        /// password, and only then can it RSA-decrypt masterKey. A wrong password throws
        /// SecurityException in the first step, while a failed RSA step yields a Password wrapping
        /// an empty string.
        /// </summary>
        public Password DecryptMasterKey(string masterKey, string privatekey, Password password)
        {
            var decryptedprivatekey = SecurityContext.Instance.DecryptString(privatekey, password);

            return new Password(SecurityContext.Instance.DecryptStringRSA(masterKey, decryptedprivatekey));
        }
        /// <summary>
        /// Created on first use with a 256-bit key size, so each GenerateKey call yields 32 random
        /// bytes. GenerateAESKey creates it and reads its key under _aesLock.
        /// </summary>
        private Aes Aes
        {
            get
            {
                if (_aes == null)
                {
                    _aes = new AesManaged() { KeySize = 256 };
                }
                return _aes;
            }
        }
        private Aes _aes;
        private readonly object _aesLock = new object();

        /// <summary>
        /// SecureFile receives the password's plaintext and reports the output name through
        /// cipherFilename; any failure it reports becomes EncryptionFailed.
        /// </summary>
        public SecurityResponse.Type EncryptFile(Password password, string filepath, out string cipherFilename)
        {
            var secureFile = new SecureFile(password.Plaintext);
            if (secureFile.Encrypt(filepath, false, out cipherFilename))
            {
                return SecurityResponse.Type.OK;
            }

            return SecurityResponse.Type.EncryptionFailed;
        }

        /// <summary>
        /// Uses the same key chain as DecryptMasterKey: the password unlocks the private key, which
        /// unwraps the folder key used for the file. Any exception along the way becomes
        /// DecryptionFailed instead of propagating.
        /// </summary>
        public SecurityResponse.Type DecryptFileWithShareKey(string folderShareKey, string privateKey, Password password, string sourceFile, string filename, out string plaintextFilename)
        {
            plaintextFilename = null;
            try
            {
                var decryptedPrivateKey = SecurityContext.Instance.DecryptString(privateKey, password);
                var folderKey = SecurityContext.Instance.DecryptStringRSA(folderShareKey, decryptedPrivateKey);

                return SecurityContext.Instance.DecryptFile(new Password(folderKey), sourceFile, filename, out plaintextFilename);
            }
            catch
            {
                return SecurityResponse.Type.DecryptionFailed;
            }
        }

        /// <summary>
        /// The plaintext is written next to the encrypted file under originalFileName, after
        /// FileManager.MakeFilenameUnique; destinationFile holds that path even when decryption
        /// fails.
        /// </summary>
        public SecurityResponse.Type DecryptFile(Password password, string sourceFile, string originalFileName, out string destinationFile)
        {
            var secureFile = new SecureFile(password.Plaintext);

            destinationFile = string.Empty;
            var sourcePath = Path.GetDirectoryName(sourceFile);
            destinationFile = Path.Combine(sourcePath, originalFileName);
            destinationFile = FileManager.MakeFilenameUnique(destinationFile);

            if (secureFile.Decrypt(sourceFile, destinationFile))
            {
                return SecurityResponse.Type.OK;
            }

            return SecurityResponse.Type.DecryptionFailed;
        }

        /// <summary>
        /// Builds a text key from a fresh 256-bit AES key. The 32 bytes Base64-encode to 44
        /// characters ending in one '='. One special character, one uppercase letter and one digit
        /// are then inserted at random positions, giving 47 characters. The final Replace turns the
        /// padding '=' into '0'; none of the inserted characters is '='.
        /// </summary>
        public string GenerateAESKey()
        {
            byte[] keyBytes;
            lock (_aesLock)
            {
                Aes.GenerateKey();
                keyBytes = Aes.Key;
            }

            string key = Convert.ToBase64String(keyBytes);

            using (var random = new RNGCryptoServiceProvider())
            {
                string special = "!£$%^&*(){[]}@:;~#";
                string number = "0123456789";
                string upperletter = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

                int ranIndex = NextSecureIndex(random, key.Length - 1);
                int specialIndex = NextSecureIndex(random, special.Length - 1);
                int numberIndex = NextSecureIndex(random, number.Length - 1);
                int upperletterIndex = NextSecureIndex(random, upperletter.Length - 1);

                key = key.Insert(ranIndex, special.ElementAt(specialIndex).ToString());

                // The position range is recomputed before each insert because the key grows by one
                // character each time.
                ranIndex = NextSecureIndex(random, key.Length - 1);
                key = key.Insert(ranIndex, upperletter.ElementAt(upperletterIndex).ToString());

                ranIndex = NextSecureIndex(random, key.Length - 1);
                key = key.Insert(ranIndex, number.ElementAt(numberIndex).ToString());
            }

            return key.Replace("=", "0");
        }

        /// <summary>
        /// Rfc2898DeriveBytes given a size makes a fresh random 32-byte salt, so each call returns
        /// something different: "Base64 salt|Base64 of 20 derived bytes". The iteration count is
        /// set before GetBytes, which is when the derivation happens.
        /// </summary>
        public string GenerateKeyFromPassword(string password)
        { 
            Rfc2898DeriveBytes k1 = new Rfc2898DeriveBytes(password,32);
            k1.IterationCount = 10000;
            byte[] key = k1.GetBytes(20);
            return Convert.ToBase64String(k1.Salt) +"|"+ 
                Convert.ToBase64String(key);
        }

        /// <summary>
        /// Each of the length characters is an independent, uniform digit; length 0 gives an empty
        /// string, and a negative length makes Enumerable.Repeat throw.
        /// </summary>
        public string GeneratePinNumber(int length)
        {
            using (var random = new RNGCryptoServiceProvider())
            {
                return new string(Enumerable.Repeat("0123456789", length)
                  .Select(s => s[NextSecureIndex(random, s.Length)]).ToArray());
            }
        }

        /// <summary>
        /// Rejection sampling keeps results uniform: bytes at or above the largest multiple of
        /// maxExclusive within 256 are drawn again. For maxExclusive 10, 256 % 10 = 6, so limit is
        /// 250 and bytes 0 to 249 map evenly onto 0 to 9. maxExclusive must be 1 to 256; zero
        /// divides by zero.
        /// </summary>
        private static int NextSecureIndex(RandomNumberGenerator random, int maxExclusive)
        {
            var buffer = new byte[1];
            int limit = 256 - (256 % maxExclusive);
            do
            {
                random.GetBytes(buffer);
            }
            while (buffer[0] >= limit);
            return buffer[0] % maxExclusive;
        }

        /// <summary>
        /// DbServerKey and EmailKey both decrypt a constant ciphertext with a constant password
        /// through DecryptString, so a mismatch throws SecurityException rather than returning an
        /// empty string.
        /// </summary>
        public string DbServerKey()
        {
            return DecryptString("<encrypted-db-server-key>",
                new Password("<db-server-key-password>"));
        }

        public string EmailKey()
        {
            return DecryptString("<encrypted-email-key>",
                new Password("<email-key-password>"));
        }

        /// <summary>
        /// Makes a 2048-bit RSA pair and returns it as (private, public), in that order, both as
        /// XML. The private key is encrypted under password with EncryptString before it is
        /// returned; the public key is returned plain.
        /// </summary>
        public Tuple<string,string> CreateKeyPair(Password password)
        {
            // Create a new key pair on target CSP
            CspParameters cspParams = new CspParameters();
            cspParams.ProviderType = 1;

            String publicKey = string.Empty;
            String privateKey = string.Empty;

            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048))
            {
                try
                {
                    publicKey = rsa.ToXmlString(false);
                    privateKey = rsa.ToXmlString(true);

                    privateKey = EncryptString(privateKey, password);
                }

                finally
                {
                    // Runs even if encryption throws, so the generated pair is not kept in a key
                    // container after the provider is disposed.
                    rsa.PersistKeyInCsp = false;
                }
            }

            return new Tuple<String, String>(privateKey, publicKey);
        }


        }
}
