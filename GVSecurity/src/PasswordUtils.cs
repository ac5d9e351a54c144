/*
 * Password rules behind SecurityContext: a password and its confirmation, strength by length and
 * by the kinds of character it holds, and the Pwned Passwords range query.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace GVSecurity
{
    public class PasswordUtils
    {
        public const int MinPasswordLen = 8;

        /// <summary>
        /// The range service; the first five characters of the password's SHA-1 are appended.
        /// </summary>
        public static string PwnedPasswordsUrl = "https://api.pwnedpasswords.com/range/";

        public enum Status
        {
            OK,
            Mismatch,
            TooShort
        }

        public enum ePasswordStrength
        {
            Blank,
            VeryWeak,
            Weak,
            Medium,
            Strong,
            VeryStrong
        }

        public Status ValaidatePassword(string rhs, string lhs)
        {
            if (rhs != lhs)
            {
                return Status.Mismatch;
            }
            if (rhs.Length < MinPasswordLen)
            {
                return Status.TooShort;
            }
            return Status.OK;
        }

        public static ePasswordStrength Strength(string password)
        {
            return Rate(password, MinPasswordLen);
        }

        /// <summary>
        /// The same scale as Strength, with twice the minimum length.
        /// </summary>
        public static ePasswordStrength MasterKeyStrength(string password)
        {
            return Rate(password, MinPasswordLen * 2);
        }

        /// <summary>
        /// Blank when empty, VeryWeak below minLength, else one step up from VeryWeak for each of
        /// lower case, upper case, digit and any other character that the password holds.
        /// </summary>
        private static ePasswordStrength Rate(string password, int minLength)
        {
            if (string.IsNullOrEmpty(password))
            {
                return ePasswordStrength.Blank;
            }
            if (password.Length < minLength)
            {
                return ePasswordStrength.VeryWeak;
            }

            int kinds = (password.Any(char.IsLower) ? 1 : 0)
                + (password.Any(char.IsUpper) ? 1 : 0)
                + (password.Any(char.IsDigit) ? 1 : 0)
                + (password.Any(c => !char.IsLower(c) && !char.IsUpper(c) && !char.IsDigit(c)) ? 1 : 0);
            return ePasswordStrength.VeryWeak + kinds;
        }

        /// <summary>
        /// Only the first five characters of the upper-case hex SHA-1 leave the machine; the
        /// answer's lines are SUFFIX:COUNT for every breached hash with that prefix.
        /// </summary>
        public static PwnedStatus HaveIBeenPwned(string password)
        {
            string hash;
            using (var sha1 = SHA1.Create())
            {
                hash = BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(password))).Replace("-", "");
            }

            try
            {
                string answer;
                using (var client = new WebClient())
                {
                    answer = client.DownloadString(PwnedPasswordsUrl + hash.Substring(0, 5));
                }

                foreach (var line in answer.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var fields = line.Split(':');
                    if (fields.Length != 2)
                    {
                        return PwnedStatus.Failed;
                    }
                    if (fields[0] == hash.Substring(5))
                    {
                        return PwnedStatus.Pwned;
                    }
                }
                return PwnedStatus.Ok;
            }
            catch (WebException e) when (e.Status == WebExceptionStatus.ConnectFailure || e.Status == WebExceptionStatus.NameResolutionFailure)
            {
                return PwnedStatus.NoInternet;
            }
            catch (WebException)
            {
                return PwnedStatus.Failed;
            }
        }
    }
}
