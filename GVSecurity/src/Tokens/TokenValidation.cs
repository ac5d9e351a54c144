/*
 * Collects token-check failures; Validated is true exactly when no error has been added.
 */
using System.Collections.Generic;

namespace GVSecurity.Tokens
{
    public class TokenValidation
    {
        public readonly List<TokenValidationStatus> Errors = new List<TokenValidationStatus>();
        public bool Validated { get { return Errors.Count == 0; } }
    }
}
