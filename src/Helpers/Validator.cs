/*
 * Boolean checks for card numbers, URLs, emails, blank strings and minimum length, built on LINQ,
 * Uri and string helpers.
 */
using System;
using System.Linq;

namespace WelsaZa.Helpers
{
    public static class Validator
    {
        public static bool IsValidCardNumber(string cardNumber)
        {
            // Accepts exactly 16 digits, so spaced or dashed numbers fail; char.IsDigit also
            // accepts non-ASCII Unicode digits.
            return cardNumber.Length == 16 && cardNumber.All(char.IsDigit);
        }

        public static bool IsValidUrl(string url)
        {
            return Uri.IsWellFormedUriString(url, UriKind.Absolute);
        }

        public static bool IsNotEmpty(string value)
        {
            return !IsEmpty(value);
        }

        public static bool IsEmpty(params string[] value)
        {
            // True when any one argument is null, empty or whitespace, so IsEmpty(a, b) is true if
            // either is blank.
            return value.Any(string.IsNullOrWhiteSpace);
        }

        public static bool IsValidEmail(string value)
        {
            // Only looks for an "@" anywhere, so "a@" passes.
            return value != null && value.Contains("@");
        }

        public static bool HasMinLength(string value, int minLength)
        {
            // A null value gives null >= minLength, which is false.
            return value?.Trim().Length >= minLength;
        }
    }
}
