/*
 * Plain exception type that only passes its message to the Exception base.
 */
using System;

namespace WelsaZa.Exceptions
{
    class CryptoException : Exception
    {
        public CryptoException(string message) : base(message)
        {

        }
    }
}
