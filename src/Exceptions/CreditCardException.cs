/*
 * Exception carrying one Errors value that names which credit card check failed, so callers switch
 * on Error rather than on a message.
 */
using System;

namespace WelsaZa.Exceptions
{
    public class CreditCardException : Exception
    {
        public enum Errors
        {
            InvalidSecCode,
            InvalidCardNumber,
            InvalidCardholder,
            Unknow,
            AllFieldsRequired,
            DuplicateTitle,
            DuplicateNumber
        }
        public Errors Error { get; }
        /// <summary>
        /// Without an argument, Error is Unknow.
        /// </summary>
        public CreditCardException(Errors error = Errors.Unknow)
        {
            Error = error;
        }
    }
}
