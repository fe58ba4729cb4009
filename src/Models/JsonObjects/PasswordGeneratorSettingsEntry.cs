/*
 * Holds password generator options: letters, symbols, digits, capitals and length.
 */
using System;
using Newtonsoft.Json;

namespace WelsaZa.Models.JsonObjects
{
    public class PasswordGeneratorSettingsEntry : BaseEntry
    {

        [JsonProperty("l")]
        public bool Letters { get; set; }

        [JsonProperty("s")]
        public bool Symbols { get; set; }

        [JsonProperty("d")]
        public bool Digits { get; set; }

        [JsonProperty("u")]
        public bool Capitals { get; set; }

        [JsonProperty("len")]
        public int Length { get; set; }

        /// <summary>
        /// A fixed guid, so the default settings always share one identity instead of getting a new
        /// one each time.
        /// </summary>
        public static Guid DefaultGuid { get; } = new Guid("62198f3c-7d4c-48fa-93a6-468ce6034a69");

        /// <summary>
        /// The defaults enable letters, capitals and digits at length 10. Symbols stays false, and
        /// Action stays 0, which is ActionCreate.
        /// </summary>
        public static PasswordGeneratorSettingsEntry MakeDefault()
        {
            return new PasswordGeneratorSettingsEntry {
                Guid = DefaultGuid,
                Type = TypePasswordGeneratorSettings,
                Letters = true,
                Capitals = true,
                Digits = true,
                Length = 10
            };
        }
    }
}
