/*
 * Encrypts a whole file with StringCipher's AES-GCM layout (header, nonce, ciphertext and tag)
 * under the PBKDF2 key of a password; the encrypted copy takes SystemInfo's encrypted extension.
 */
using System.IO;

namespace GVSecurity
{
    public class SecureFile
    {
        private readonly string _password;

        public SecureFile(string password)
        {
            _password = password;
        }

        /// <summary>
        /// Writes filepath plus EncryptedFileExension; the original is removed only when
        /// deleteOriginal is true and the encrypted file has been written.
        /// </summary>
        public bool Encrypt(string filepath, bool deleteOriginal, out string cipherFilename)
        {
            cipherFilename = filepath + SystemInfo.SystemInfo.Instance.EncryptedFileExension;
            try
            {
                var ciphertext = new StringCipher().EncryptString(File.ReadAllBytes(filepath), PBKDF2.ToBytes(_password));
                File.WriteAllBytes(cipherFilename, ciphertext);
            }
            catch (IOException)
            {
                return false;
            }

            if (deleteOriginal)
            {
                File.Delete(filepath);
            }
            return true;
        }

        /// <summary>
        /// A wrong password, or a file that this class did not write, returns false and writes no
        /// destination file.
        /// </summary>
        public bool Decrypt(string sourceFile, string destinationFile)
        {
            byte[] plaintext;
            try
            {
                plaintext = new StringCipher().DecryptString(File.ReadAllBytes(sourceFile), PBKDF2.ToBytes(_password));
            }
            catch (SecurityException)
            {
                return false;
            }

            File.WriteAllBytes(destinationFile, plaintext);
            return true;
        }
    }
}
