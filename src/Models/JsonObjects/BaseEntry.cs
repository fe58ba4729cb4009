/*
 * Defines the header that every stored entry shares, and the ImageLink helper that turns an icon
 * source into a URL. BaseEntry carries a guid, a numeric type code, a time and an action code
 * under x-prefixed JSON keys, and subclasses add their own fields. ImageLink can only be built
 * through its static factories. SetSize optionally sizes it, and ToUrl resolves it: a stored URI
 * is returned as is, otherwise the nested UriNormalizer builds one from a domain.
 */
using System;
using Newtonsoft.Json;
using WelsaZa.Helpers;
using WelsaZa.Platform;
using Xamarin.Forms;

namespace WelsaZa.Models.JsonObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class BaseEntry : JsonObject
    {
        /// <summary>
        /// Values for Type; the codes are not consecutive.
        /// </summary>
        public const int TypePassword = 0;
        public const int TypeCard = 2;
        public const int TypePasswordGeneratorSettings = 4;
        public const int TypeUserSettings = 7;
        public const int TypeSharingJournal = 11;
        public const int TypeBankAccount = 12;
        public const int TypePersonalIDs = 13;

        [JsonIgnore] public static string PasswordPlaceholderType = "1";
        [JsonIgnore] public static string PasswordIconsUrl = "http://icons.vault.example/icon/";

        /// <summary>
        /// Values for Action. An entry with ActionDelete acts as a deletion marker, as MakeDeleted
        /// and EntryWrapper show.
        /// </summary>
        public const int ActionCreate = 0;
        public const int ActionDelete = 2;

        [JsonProperty("x-guid")]
        public Guid Guid { get; set; }

        [JsonProperty("x-type")]
        public int Type { get; set; }

        [JsonProperty("x-time")]
        public long Time { get; set; }

        [JsonProperty("x-action")]
        public int Action { get; set; }

        /// <summary>
        /// Builds a deletion marker that carries only a type and a guid. Time stays 0 and no
        /// subclass fields are set.
        /// </summary>
        public static BaseEntry MakeDeleted(int type, Guid guid)
        {
            return new BaseEntry
            {
                Type = type,
                Guid = guid,
                Action = ActionDelete
            };
        }
    }

    public class ImageLink
    {
        private int size;

        private string completeUri;
        private string domain;

        public bool IsResource { get; private set; }

        private ImageLink() { }

        /// <summary>
        /// Returns the same instance so the size can be chained after a factory call.
        /// </summary>
        public ImageLink SetSize(int size)
        {
            this.size = size;
            return this;
        }

        /// <summary>
        /// A URI given to a factory wins. Otherwise the domain from FromDomain is turned into an
        /// icon URL at the current size.
        /// </summary>
        public string ToUrl()
        {
            return completeUri ?? new UriNormalizer().Normalize(domain, size).AbsoluteUri;
        }

        /// <summary>
        /// Keeps the resource id as the URI and flags it, so callers can tell a local resource from
        /// a web address.
        /// </summary>
        public static ImageLink FromResource(string resourceId)
        {
            return new ImageLink
            {
                completeUri = resourceId,
                IsResource = true
            };
        }

        public static ImageLink FromRaw(string url)
        {
            return new ImageLink { completeUri = url };
        }

        public static ImageLink FromPopular(string popularId)
        {
            return new ImageLink() { completeUri = "http://images.vault.example/images/" + popularId };
        }

        /// <summary>
        /// A null or empty domain falls back to the name default, so the icon lookup still gets a
        /// value.
        /// </summary>
        public static ImageLink FromDomain(string domain)
        {
            return new ImageLink
            {
                domain = string.IsNullOrEmpty(domain) ? "default" : domain,
            };
        }

        private class UriNormalizer
        {
            /// <summary>
            /// Absolute http or https inputs pass through unchanged. Any other name with a nonzero
            /// size is escaped into the icon service path, followed by the size and the placeholder
            /// type.
            /// </summary>
            internal Uri Normalize(string url, int size)
            {
                var urlString = "";
                if (url.StartsWith("http://", StringComparison.Ordinal) || url.StartsWith("https://", StringComparison.Ordinal))
                {
                    urlString = url;
                }
                else if (size != 0)
                {
                    urlString = $"{BaseEntry.PasswordIconsUrl}{Uri.EscapeDataString(url ?? "error")}/{size}.png?type={BaseEntry.PasswordPlaceholderType}";
                }

                return new Uri(urlString);
            }
        }
    }
}
