/*
 * Reduces a URL or host name to its last two dot-separated labels, lowercased, and compares values
 * by that text.
 */
using System;
using System.Text.RegularExpressions;

namespace WelsaZa.Models.JsonObjects
{
    public struct SecondLevelDomain
    {
        /// <summary>
        /// True only for a default-constructed value, since the constructor always stores a string.
        /// </summary>
        public bool IsEmpty => domain == null;

        private readonly string domain;

        public SecondLevelDomain(string urlOrHost)
        {
            domain = GetBaseDomain((urlOrHost ?? "").ToLower());
        }

        /// <summary>
        /// Takes the final label pair once the host is extracted. Host a.b.c yields b.c, and a name
        /// without a dot yields an empty string.
        /// </summary>
        private static string GetBaseDomain(string url)
        {
            return Regex.Match(GetHost(url), @"([^\.]+\.[^\.]+)$").Groups[1].Value;
        }

        private static string GetHost(string url)
        {
            return Uri.IsWellFormedUriString(url, UriKind.Absolute) 
                ? new Uri(url).Host
                : url;
        }

        public override string ToString() => domain;

        public override bool Equals(object obj)
        {
            return obj is SecondLevelDomain && ((SecondLevelDomain)obj).domain == domain;
        }

        public override int GetHashCode()
        {
            return domain.GetHashCode();
        }
    }
}
