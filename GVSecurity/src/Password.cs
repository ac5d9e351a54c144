/*
 * A password or key in plain text, and the 32-byte PBKDF2 key that StringCipher takes from it.
 */
namespace GVSecurity
{
    public class Password
    {
        public Password(string plaintext)
        {
            Plaintext = plaintext;
        }

        public string Plaintext { get; private set; }

        public byte[] ToPBKDF2_Bytes()
        {
            return PBKDF2.ToBytes(Plaintext);
        }
    }
}
