/*
 * Converts between lowercase hex strings and byte arrays.
 */
using System;
using System.Linq;

namespace WelsaZa.Helpers
{
    public static class ConvertExtensions
    {
        public static byte[] ToHexArray(this string hex)
        {
            // Each even index starts a two-character pair: "0aff" yields 0x0A, 0xFF; an odd length
            // makes Substring throw.
            return Enumerable
                .Range(0, hex.Length)
                .Where(x=>x % 2 == 0)
                .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                .ToArray();
        }

        public static string ToHexString(this byte[] ba)
        {
            // BitConverter gives "0A-FF", and removing dashes and lowering gives "0aff".
            return BitConverter.ToString(ba).Replace("-", "").ToLower();
        }
    }
}
