/*
 * Issues and checks tokens that bind an issue time, an asset GUID and an asset id. A token is
 * Base64 of 8 time bytes, 16 GUID bytes and the id's digits, optionally wrapped by SecureItem.
 * ValidateToken unpacks the same layout, checks age, then GUID, then id, and returns the first
 * failure it finds.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace GVSecurity.Tokens
{
    public enum TokenValidationStatus
    {
        Expired,
        WrongUser,
        WrongPurpose,
        WrongGuid,
        Invalid,
        Used,
        OK
    }

    public class TokenManager
    {
        /// <summary>
        /// With secured false, the token must be the raw Base64 from GenerateToken. Bad Base64
        /// throws FormatException, and fewer than 24 decoded bytes make BitConverter or the Guid
        /// constructor throw.
        /// </summary>
        public TokenValidationStatus ValidateToken(string assetUid, int assetId, string ciphertoken, int expirePeriodInHours, bool secured = true)
        {
            string token = ciphertoken;
            if (secured)
            {
                var ciphertext = new SecureItem(ciphertoken, false);
                token = ciphertext.Plaintext;
            }

            byte[] data = Convert.FromBase64String(token);
            byte[] when = data.Take(8).ToArray();
            byte[] auid = data.Skip(8).Take(16).ToArray();
            byte[] uid = data.Skip(24).ToArray();

            // Expired means issued before now minus the period: with 24 hours, a token from 25
            // hours ago fails and one from 23 hours ago passes. Both times are UTC, because
            // ToBinary keeps the Kind.
            if (DateTime.FromBinary(BitConverter.ToInt64(when, 0)) < DateTime.UtcNow.AddHours(expirePeriodInHours * -1))
            {
                return TokenValidationStatus.Expired;
            }

            Guid uuid = new Guid(auid);

            // Guid.ToString() gives the lowercase hyphenated form, so assetUid must use that form;
            // an uppercase or braced GUID gives WrongGuid.
            if (uuid.ToString() != assetUid)
            {
                return TokenValidationStatus.WrongGuid;
            }

            // The id is written as ASCII digits and read back as UTF-8; the two encodings agree
            // for digits and '-'.
            if (Convert.ToString(assetId) != Encoding.UTF8.GetString(uid))
            {
                return TokenValidationStatus.WrongUser;
            }

            return TokenValidationStatus.OK;
        }

        public string GenerateToken(string assetUid, int assetId, bool secured = true)
        {
            // UtcNow is used so the age check in ValidateToken compares UTC with UTC.
            byte[] when = BitConverter.GetBytes(DateTime.UtcNow.ToBinary());
            byte[] auid = Guid.Parse(assetUid).ToByteArray();
            byte[] uid = Encoding.ASCII.GetBytes(Convert.ToString(assetId));

            var combineBytes = new byte[when.Length + auid.Length + uid.Length];
            System.Buffer.BlockCopy(when, 0, combineBytes, 0, when.Length);
            System.Buffer.BlockCopy(auid, 0, combineBytes, when.Length, auid.Length);
            System.Buffer.BlockCopy(uid, 0, combineBytes, when.Length + auid.Length, uid.Length);

            string token = Convert.ToBase64String(combineBytes);

            if (secured)
            {
                var cipherText = new SecureItem(token,true);
                return cipherText.Ciphertext;
            }
            else return token;
        }
    }
}
