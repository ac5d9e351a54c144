/*
 * Outcomes of a breached-password check; SecurityContext returns TooShort for short passwords
 * without checking them.
 */
using System.Security.Cryptography;

namespace GVSecurity
{
    public enum PwnedStatus
    {
        TooShort,
        Pwned,
        Ok,
        Failed,
        NoInternet
    }
}
