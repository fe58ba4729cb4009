/*
 * Stores one login entry: title, username, password, URL, optional mobile link, note, flags and
 * sharing recipients. Hostname, the second-level domain and the icon link are all derived from Url
 * on every read, so changing Url updates them together.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace WelsaZa.Models.JsonObjects
{

    [JsonObject(MemberSerialization.OptIn)]
    public class PasswordEntry : BaseEntry
    {
        [JsonProperty("ver")]
        public int Version { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("mobile_link")]
        public string MobileLink { get; set; }

        [JsonProperty("note")]
        public string Note { get; set; }

        [JsonProperty("auto")]
        public bool Auto { get; set; }

        [JsonProperty("reqMaster")]
        public bool ReqMaster { get; set; }

        [JsonProperty("type")]
        public string PasswordType { get; set; }

        /// <summary>
        /// Starts as an empty list, and parsing ignores JSON nulls, so a null recipients value
        /// leaves it empty rather than null.
        /// </summary>
        [JsonProperty("recipients")]
        public List<string> Recipients { get; set; } = new List<string>();

        /// <summary>
        /// Computed from Url and written to JSON. The empty setter lets deserialization proceed
        /// while discarding the stored value. A relative or malformed Url gives an empty host.
        /// </summary>
        [JsonProperty("hostname")]
        public string Hostname
        {
            get => Uri.IsWellFormedUriString(Url, UriKind.Absolute) ? new Uri(Url).Host : string.Empty;
            // ReSharper disable once ValueParameterNotUsed
            set { }
        }

        [JsonProperty("lastUsed")]
        public long LastUsed { get; set; }

        [JsonProperty("cnt")]
        public int Cnt { get; set; }

        [JsonProperty("created")]
        public long Created { get; set; }

        [JsonProperty("fprint")]
        public string Fprint { get; set; }

        [JsonProperty("CRC")]
        public long Crc { get; set; }

        [JsonIgnore]
        public ImageLink Image
        {
            // Built from the last two host labels, so host a.b.c shows the icon for b.c. An empty
            // domain falls back to default.
            get => ImageLink.FromDomain(GetSecondLevelDomain());
        }

        [JsonIgnore]
        public SecondLevelDomain SecondLevelDomain => new SecondLevelDomain(Hostname);

        [JsonIgnore]
        public string SecondLevelDomainText => GetSecondLevelDomain();

        private string GetSecondLevelDomain()
        {
            return new SecondLevelDomain(Hostname).ToString();
        }

        /// <summary>
        /// Prefers the mobile link when one is set, otherwise the web URL.
        /// </summary>
        [JsonIgnore]
        public string ActualLink => string.IsNullOrEmpty(MobileLink) ? Url : MobileLink;

        /// <summary>
        /// True only for entries of the password type that are not deleted.
        /// </summary>
        [JsonIgnore]
        public bool IsActivePassword => Action != ActionDelete && Type == TypePassword;
    }
}
