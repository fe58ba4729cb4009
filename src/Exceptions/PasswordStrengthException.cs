/*
 * Exception that carries one VulnerabilityMode, set only by the constructor; no message reaches
 * the Exception base, so callers must read Vulnerability.
 */
using System;

namespace WelsaZa.Exceptions
{
    public class PasswordStrengthException : Exception
    {
        public enum VulnerabilityMode
        {
            LengthLt6Char,
            Weak
        }

        public VulnerabilityMode Vulnerability { get; }

        public PasswordStrengthException(VulnerabilityMode vulnerability)
        {
            Vulnerability = vulnerability;
        }
    }
}
