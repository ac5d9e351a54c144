/*
 * Raised by StringCipher; Type tells the catcher which SecurityResponse the failure stands for.
 */
using System;

namespace GVSecurity
{
    public class SecurityException : Exception
    {
        public SecurityException(string message, SecurityResponse.Type type) : base(message)
        {
            Type = type;
        }

        public SecurityResponse.Type Type { get; private set; }
    }
}
