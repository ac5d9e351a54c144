/*
 * Tests TokenManager's tokens tied to an asset id and a user number, in both the secured form and
 * the raw form selected by the false flag. Each instance takes a fresh asset Guid, so tokens from
 * different tests never match one another's asset.
 */
using System;
using System.Security.Cryptography;
using GVSecurity.Tokens;
using Xunit;

namespace Security.Tests
{
    public class TokenManagerTests
    {
        private readonly TokenManager _tokens = new TokenManager();
        private readonly string _asset = Guid.NewGuid().ToString();

        [Fact]
        public void SecuredToken_ValidatesForItsAssetAndUser()
        {
            var token = _tokens.GenerateToken(_asset, 42);

            // The 24 passed here is the allowed age of the token, which a freshly generated token
            // is well within.
            Assert.Equal(TokenValidationStatus.OK, _tokens.ValidateToken(_asset, 42, token, 24));
        }

        [Fact]
        public void RawToken_ValidatesWithoutSecureItem()
        {
            var token = _tokens.GenerateToken(_asset, 42, false);

            Assert.Equal(TokenValidationStatus.OK, _tokens.ValidateToken(_asset, 42, token, 24, false));
            // A raw token given to the secured path is expected to fail as it is unprotected,
            // raising a CryptographicException or a subclass of it, and not to return a status.
            Assert.ThrowsAny<CryptographicException>(() => _tokens.ValidateToken(_asset, 42, token, 24));
        }

        [Fact]
        public void ValidateToken_ReportsExpiredWrongGuidAndWrongUser()
        {
            var token = _tokens.GenerateToken(_asset, 42);

            // An allowed age of -1 puts even a token made a moment ago past its limit.
            Assert.Equal(TokenValidationStatus.Expired, _tokens.ValidateToken(_asset, 42, token, -1));
            Assert.Equal(TokenValidationStatus.WrongGuid, _tokens.ValidateToken(Guid.NewGuid().ToString(), 42, token, 24));
            // The asset is right and only the user number differs (43 instead of 42), which
            // isolates WrongUser.
            Assert.Equal(TokenValidationStatus.WrongUser, _tokens.ValidateToken(_asset, 43, token, 24));
        }
    }
}
