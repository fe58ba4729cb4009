/*
 * Builds a random password from the character sets that an options object switches on, drawing
 * every character with the cryptographic random number generator. One character comes from each
 * chosen set first, the rest from all chosen sets joined, and the final shuffle keeps those
 * guaranteed characters from always sitting at the front.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace WelsaZa.Utils
{
    public static class SecurePassword
    {
        private const string Letters = "abcdefghijklmnopqrstuvwxyz";
        private const string Capitals = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string Digits = "0123456789";
        private const string Symbols = "!@#$%^&*()-_=+[]{};:,.<>?/";

        /// <summary>
        /// Every chosen set appears at least once when the length allows it; throws when no set is
        /// chosen or the length is not positive.
        /// </summary>
        public static string GenerateSecurePassword(PasswordComplexityOptions options)
        {
            var sets = new List<string>();
            if (options.Letters) sets.Add(Letters);
            if (options.Capitals) sets.Add(Capitals);
            if (options.Digits) sets.Add(Digits);
            if (options.Symbols) sets.Add(Symbols);
            if (sets.Count == 0 || options.Length <= 0)
                throw new ArgumentException("No character set chosen or no length given.", nameof(options));

            var all = string.Concat(sets);
            // Sets are added in the order letters, capitals, digits, symbols, so with Length 2 and
            // all four chosen, Take keeps only letters and capitals and a digit or symbol may be
            // missing.
            var chars = sets.Take(options.Length).Select(Pick).ToList();
            while (chars.Count < options.Length)
                chars.Add(Pick(all));

            return new string(chars.OrderBy(c => RandomNumberGenerator.GetInt32(int.MaxValue)).ToArray());
        }

        private static char Pick(string set) => set[RandomNumberGenerator.GetInt32(set.Length)];
    }
}
