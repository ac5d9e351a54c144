/*
 * Protects a token for the current user with DPAPI (ProtectedData), as Base64 text, and gives it
 * back. A ciphertext that was not protected for this user throws.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace GVSecurity.Tokens
{
    public class SecureItem
    {
        /// <summary>
        /// With encrypt true, text is the plaintext and Ciphertext is computed; with encrypt false,
        /// text is the ciphertext and Plaintext is computed.
        /// </summary>
        public SecureItem(string text, bool encrypt)
        {
            if (encrypt)
            {
                Plaintext = text;
                Ciphertext = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser));
            }
            else
            {
                Ciphertext = text;
                Plaintext = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(text), null, DataProtectionScope.CurrentUser));
            }
        }

        public string Plaintext { get; private set; }

        public string Ciphertext { get; private set; }
    }
}
