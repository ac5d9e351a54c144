/*
 * Example: rates a password, checks it against Pwned Passwords, then encrypts a file under a
 * folder key shared with the password's key pair and decrypts it back with the share key.
 */
using System;
using System.IO;
using GVSecurity;

namespace Example
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Any count other than two arguments prints the usage line and exits with code 2.
            if (args.Length != 2)
            {
                Console.WriteLine("usage: Example <file> <password>");
                return 2;
            }

            var file = args[0];
            var password = new Password(args[1]);
            var security = SecurityContext.Instance;

            // The same variable the tests use lets a run point the breach check at a local stub
            // instead of the public service.
            var url = Environment.GetEnvironmentVariable("PWNED_PASSWORDS_URL");
            if (!string.IsNullOrEmpty(url))
            {
                PasswordUtils.PwnedPasswordsUrl = url;
            }

            Console.WriteLine("Strength:       " + security.PasswordStrength(password.Plaintext));
            Console.WriteLine("HaveIBeenPwned: " + security.HaveIBeenPwned(password.Plaintext));

            var keyPair = security.CreateKeyPair(password);
            var folderKey = security.GenerateAESKey();
            // The share key is the folder key wrapped with the pair's public half, Item2. Opening
            // it later needs Item1 together with the password.
            var shareKey = security.EncryptStringRSA(folderKey, keyPair.Item2);

            // The folder key text itself acts as the file password. The encrypted copy is written
            // beside the file, and the original is kept.
            var result = security.EncryptFile(new Password(folderKey), file, out string cipherFile);
            if (result == SecurityResponse.Type.OK)
            {
                // The original still exists, so the decrypted copy is expected to take a numbered
                // name such as "name (1).ext" in the same folder.
                result = security.DecryptFileWithShareKey(shareKey, keyPair.Item1, password, cipherFile, Path.GetFileName(file), out string plainFile);
                if (result == SecurityResponse.Type.OK)
                {
                    // Equal hashes on the two lines show that the round trip restored the same
                    // bytes.
                    Console.WriteLine(file + "  " + security.GetFileHash(file));
                    Console.WriteLine(plainFile + "  " + security.GetFileHash(plainFile));
                    return 0;
                }
            }

            // result holds the response of whichever step failed, encryption or decryption.
            Console.WriteLine("Failed: " + result);
            return 1;
        }
    }
}
