/*
 * Tests the Pwned Passwords check against a local stub whose address arrives in
 * PWNED_PASSWORDS_URL. Each check first repoints the static PasswordUtils.PwnedPasswordsUrl, then
 * asks SecurityContext. Dispose puts the address captured at construction back, so the next test
 * starts from the default again.
 */
using System;
using GVSecurity;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Runs against stubs/pwned_passwords.py, which test.sh starts and names in PWNED_PASSWORDS_URL.
    /// </summary>
    public class PwnedPasswordsTests : IDisposable
    {
        /// <summary>
        /// Null when the stub isn't running; each test asserts on it first, so the failure reads as
        /// a missing stub and not as a wrong status.
        /// </summary>
        private readonly string _stubUrl = Environment.GetEnvironmentVariable("PWNED_PASSWORDS_URL");
        private readonly string _defaultUrl = PasswordUtils.PwnedPasswordsUrl;

        public void Dispose()
        {
            PasswordUtils.PwnedPasswordsUrl = _defaultUrl;
        }

        /// <summary>
        /// The URL is static, shared state, so it stays changed until Dispose restores it.
        /// </summary>
        private PwnedStatus Check(string url, string password)
        {
            PasswordUtils.PwnedPasswordsUrl = url;
            return SecurityContext.Instance.HaveIBeenPwned(password);
        }

        [Fact]
        public void HaveIBeenPwned_AnswersFromTheRangeService()
        {
            Assert.NotNull(_stubUrl);
            Assert.Equal(PwnedStatus.Pwned, Check(_stubUrl, "password"));
            Assert.Equal(PwnedStatus.Ok, Check(_stubUrl, "Unlisted-Pa55word!"));
            // Six characters is below MinPasswordLen of 8, and the test expects TooShort rather
            // than a range answer.
            Assert.Equal(PwnedStatus.TooShort, Check(_stubUrl, "123456"));
        }

        [Fact]
        public void HaveIBeenPwned_ReportsNoConnectionAndErrorStatus()
        {
            Assert.NotNull(_stubUrl);
            // Nothing normally listens on loopback port 1, so the connection is refused; that is
            // ConnectFailure, which maps to NoInternet.
            Assert.Equal(PwnedStatus.NoInternet, Check("http://127.0.0.1:1/range/", "password"));
            // The test expects a WebException with neither connection status here, which falls
            // through to Failed.
            Assert.Equal(PwnedStatus.Failed, Check(_stubUrl.Replace("/range/", "/missing/"), "password"));
        }
    }
}
