/*
 * Tests SecurityContext end to end: password rules, hashes, string and file encryption, RSA
 * wrapping of keys, and key and PIN generation. xUnit builds a new instance for each test, so each
 * test gets its own temporary folder under a fresh Guid. Dispose deletes that folder and
 * everything in it. Only the file tests use WriteFile.
 */
using System;
using System.IO;
using System.Linq;
using GVSecurity;
using Xunit;

namespace Security.Tests
{
    public class SecurityContextTests : IDisposable
    {
        private readonly SecurityContext _security = SecurityContext.Instance;
        /// <summary>
        /// A Guid name keeps parallel test classes and leftover runs from sharing a folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public SecurityContextTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string WriteFile(string name, string text)
        {
            var path = Path.Combine(_folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ValaidatePassword_ChecksConfirmationThenLength()
        {
            Assert.Equal(PasswordUtils.Status.OK, _security.ValaidatePassword("longenough", "longenough"));
            // The two strings differ only in the case of one letter, and the comparison is
            // ordinal, so this is a Mismatch. The mismatch check comes before the length check.
            Assert.Equal(PasswordUtils.Status.Mismatch, _security.ValaidatePassword("longenough", "longEnough"));
            Assert.Equal(PasswordUtils.Status.TooShort, _security.ValaidatePassword("short", "short"));
        }

        [Fact]
        public void PasswordStrength_CountsLengthAndKindsOfCharacter()
        {
            Assert.Equal(PasswordUtils.ePasswordStrength.Blank, _security.PasswordStrength(""));
            // This password holds all four kinds, but at 7 characters it is under the 8 minimum,
            // so the length rule alone gives VeryWeak.
            Assert.Equal(PasswordUtils.ePasswordStrength.VeryWeak, _security.PasswordStrength("Ab1!xyz"));
            // From here on each password is 8 characters: one kind gives Weak, lower and upper
            // give Medium, adding digits gives Strong.
            Assert.Equal(PasswordUtils.ePasswordStrength.Weak, _security.PasswordStrength("abcdefgh"));
            Assert.Equal(PasswordUtils.ePasswordStrength.Medium, _security.PasswordStrength("abcdEFGH"));
            Assert.Equal(PasswordUtils.ePasswordStrength.Strong, _security.PasswordStrength("abcdEF12"));
            // The space and the '!' both count as the "other" kind, making four kinds: VeryWeak
            // plus 4 is VeryStrong.
            Assert.Equal(PasswordUtils.ePasswordStrength.VeryStrong, _security.PasswordStrength("abcE12 !"));
        }

        [Fact]
        public void MasterKeyStrength_NeedsTwiceTheLength()
        {
            // This password is 15 characters, one short of the 16 that the master-key rating
            // needs, so it is VeryWeak despite holding four kinds.
            Assert.Equal(PasswordUtils.ePasswordStrength.VeryWeak, _security.MasterKeyStrength("abcE12!xyzW3456"));
            // VeryStrong needs at least 16 characters and all four kinds, so the test relies on a
            // generated 47-character key holding lower case, upper case, digits and some other
            // character.
            Assert.Equal(PasswordUtils.ePasswordStrength.VeryStrong, _security.MasterKeyStrength(_security.GenerateAESKey()));
        }

        [Fact]
        public void PasswordHash_IsRepeatableAndMatchesTheBytes()
        {
            var bytes = _security.PasswordAsHashedBytes("correct horse");

            Assert.Equal(32, bytes.Length);
            // PasswordHash is the Base64 text of the same 32 bytes that PasswordAsHashedBytes
            // returns.
            Assert.Equal(Convert.ToBase64String(bytes), _security.PasswordHash("correct horse"));
            Assert.NotEqual(_security.PasswordHash("correct horse"), _security.PasswordHash("correct horsE"));
        }

        [Fact]
        public void GetFileHash_FollowsTheContents()
        {
            var first = WriteFile("a.txt", "same");
            var second = WriteFile("b.txt", "same");
            var third = WriteFile("c.txt", "other");

            // Two files with the same contents under different names hash equally, so the hash
            // depends on the bytes and not on the path.
            Assert.Equal(_security.GetFileHash(first), _security.GetFileHash(second));
            Assert.NotEqual(_security.GetFileHash(first), _security.GetFileHash(third));
        }

        [Fact]
        public void EncryptString_RoundTripsOnlyUnderTheSamePassword()
        {
            var ciphertext = _security.EncryptString("secret message ü", new Password("pa55word!"));

            Assert.Equal("secret message ü", _security.DecryptString(ciphertext, new Password("pa55word!")));
            // A wrong password and input that was never encrypted are both reported as
            // NotEncrypted, so the caller cannot tell them apart.
            var wrong = Assert.Throws<SecurityException>(() => _security.DecryptString(ciphertext, new Password("pa55word?")));
            Assert.Equal(SecurityResponse.Type.NotEncrypted, wrong.Type);
            var plain = Assert.Throws<SecurityException>(() => _security.DecryptString("not base64!", new Password("pa55word!")));
            Assert.Equal(SecurityResponse.Type.NotEncrypted, plain.Type);
            // "password" is valid Base64 (8 characters decode to 6 bytes), so this case gets past
            // decoding and is expected to fail on its length.
            var shortBase64 = Assert.Throws<SecurityException>(() => _security.DecryptString("password", new Password("pa55word!")));
            Assert.Equal(SecurityResponse.Type.NotEncrypted, shortBase64.Type);
        }

        [Fact]
        public void StringCipher_RefusesAKeyOfTheWrongSize()
        {
            var cipher = new StringCipher();

            // A 16-byte key is refused with InvalidKey; the PBKDF2 keys that Password produces are
            // 32 bytes.
            var error = Assert.Throws<SecurityException>(() => cipher.EncryptString("text", new byte[16]));
            Assert.Equal(SecurityResponse.Type.InvalidKey, error.Type);
        }

        [Fact]
        public void CreateFolderEncryptionKey_ReturnsTheKeyUnderTheMasterKey()
        {
            var masterKey = new Password("master key 1A!");

            // The key comes back through the out parameter, and the return value is that key
            // encrypted in the EncryptString form, so DecryptString with the master key recovers
            // it.
            var encrypted = _security.CreateFolderEncryptionKey(masterKey, out string folderKey);

            Assert.Equal(47, folderKey.Length);
            Assert.Equal(folderKey, _security.DecryptString(encrypted, masterKey));
        }

        [Fact]
        public void KeyPair_WrapsAKeyThatDecryptMasterKeyUnwraps()
        {
            var password = new Password("owner password");
            // Item2 is the key that EncryptStringRSA wraps with. Item1 is given to
            // DecryptMasterKey together with the same password.
            var pair = _security.CreateKeyPair(password);
            var masterKey = _security.GenerateAESKey();

            var wrapped = _security.EncryptStringRSA(masterKey, pair.Item2);

            Assert.Equal(masterKey, _security.DecryptMasterKey(wrapped, pair.Item1, password).Plaintext);
        }

        [Fact]
        public void DecryptStringRSA_WithoutThePrivateKeyGivesEmptyString()
        {
            var pair = _security.CreateKeyPair(new Password("first"));

            var wrapped = _security.EncryptStringRSA("folder key", pair.Item2);

            // Decrypting with the public key, and encrypting with a key XML that has no values,
            // both return an empty string instead of throwing.
            Assert.Equal(string.Empty, _security.DecryptStringRSA(wrapped, pair.Item2));
            Assert.Equal(string.Empty, _security.EncryptStringRSA("folder key", "<RSAKeyValue/>"));
        }

        [Fact]
        public void EncryptFile_ThenDecryptFile_GivesTheContentsBackUnderAUniqueName()
        {
            var original = WriteFile("report.txt", "file contents");
            var password = new Password("file password");

            Assert.Equal(SecurityResponse.Type.OK, _security.EncryptFile(password, original, out string cipherFile));
            // The encrypted copy is the full original path plus ".gv_lock", and the original file
            // stays in place.
            Assert.Equal(original + ".gv_lock", cipherFile);
            Assert.True(File.Exists(original));
            Assert.NotEqual("file contents", File.ReadAllText(cipherFile));

            // The name is resolved in the cipher file's folder. report.txt still exists there, so
            // the first copy becomes "report (1).txt" and the second "report (2).txt".
            Assert.Equal(SecurityResponse.Type.OK, _security.DecryptFile(password, cipherFile, "report.txt", out string first));
            Assert.Equal(SecurityResponse.Type.OK, _security.DecryptFile(password, cipherFile, "report.txt", out string second));

            Assert.Equal(Path.Combine(_folder, "report (1).txt"), first);
            Assert.Equal(Path.Combine(_folder, "report (2).txt"), second);
            Assert.Equal("file contents", File.ReadAllText(second));
        }

        [Fact]
        public void DecryptFile_FailsWithoutWritingForAWrongPasswordOrAFileItDidNotWrite()
        {
            var original = WriteFile("notes.txt", "file contents");
            _security.EncryptFile(new Password("right"), original, out string cipherFile);
            var foreign = WriteFile("foreign.gv_lock", "short");

            Assert.Equal(SecurityResponse.Type.DecryptionFailed, _security.DecryptFile(new Password("wrong"), cipherFile, "out.txt", out string destination));
            // The out path is assigned even when decryption fails, which lets the test check that
            // no file was written there.
            Assert.False(File.Exists(destination));
            Assert.Equal(SecurityResponse.Type.DecryptionFailed, _security.DecryptFile(new Password("right"), foreign, "out.txt", out destination));
            Assert.False(File.Exists(destination));
        }

        [Fact]
        public void DecryptFileWithShareKey_UnwrapsTheFolderKeyAndDecrypts()
        {
            var password = new Password("member password");
            var pair = _security.CreateKeyPair(password);
            var folderKey = _security.GenerateAESKey();
            var shareKey = _security.EncryptStringRSA(folderKey, pair.Item2);
            var original = WriteFile("shared.txt", "shared contents");
            _security.EncryptFile(new Password(folderKey), original, out string cipherFile);
            // The original is deleted first, so its name is free and the decrypted file takes that
            // exact path.
            File.Delete(original);

            Assert.Equal(SecurityResponse.Type.OK, _security.DecryptFileWithShareKey(shareKey, pair.Item1, password, cipherFile, "shared.txt", out string plainFile));
            Assert.Equal(original, plainFile);
            Assert.Equal("shared contents", File.ReadAllText(plainFile));
            // The wrong password cannot open the key-pair side, so the folder key never unwraps
            // and the result is DecryptionFailed.
            Assert.Equal(SecurityResponse.Type.DecryptionFailed, _security.DecryptFileWithShareKey(shareKey, pair.Item1, new Password("intruder"), cipherFile, "shared.txt", out plainFile));
        }

        [Fact]
        public void GenerateAESKey_Gives47CharactersWithoutPadding()
        {
            var key = _security.GenerateAESKey();

            Assert.Equal(47, key.Length);
            Assert.DoesNotContain("=", key);
            // Two keys in a row differ, which shows each key is freshly random.
            Assert.NotEqual(key, _security.GenerateAESKey());
        }

        [Fact]
        public void GenerateKeyFromPassword_GivesSaltAndKeyFreshEachTime()
        {
            // The result is two Base64 fields joined by '|', decoding to 32 and then 20 bytes.
            // Repeated calls differ, so each call draws new randomness.
            var parts = _security.GenerateKeyFromPassword("password").Split('|');

            Assert.Equal(32, Convert.FromBase64String(parts[0]).Length);
            Assert.Equal(20, Convert.FromBase64String(parts[1]).Length);
            Assert.NotEqual(_security.GenerateKeyFromPassword("password"), _security.GenerateKeyFromPassword("password"));
        }

        [Fact]
        public void GeneratePinNumber_GivesDigitsOfTheLength()
        {
            var pin = _security.GeneratePinNumber(6);

            Assert.Equal(6, pin.Length);
            Assert.True(pin.All(char.IsDigit));
        }
    }
}
