/*
 * Holds one bank account record: bank name, routing and account numbers, PIN, SWIFT code and IBAN,
 * plus usage counters. Each is mapped to a short JSON key on top of the common entry header.
 */
using Newtonsoft.Json;

namespace WelsaZa.Models.JsonObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class BankAccountEntry : BaseEntry
    {
        [JsonProperty("bank_name")]
        public string BankName { get; set; }

        [JsonProperty("routing")]
        public string RoutingNumber { get; set; }

        [JsonProperty("account")]
        public string AccountNumber { get; set; }

        [JsonProperty("pin")]
        public string PinNumber { get; set; }

        [JsonProperty("swift_code")]
        public string SwiftCode { get; set; }

        [JsonProperty("iban")]
        public string IBAN { get; set; }

        [JsonProperty("LastUsed")]
        public long LastUsed { get; set; }

        [JsonProperty("cnt")]
        public int Cnt { get; set; }

        [JsonProperty("created")]
        public long Created { get; set; }

        /// <summary>
        /// This icon name is fixed for list display and excluded from JSON, so it is never stored
        /// or sent.
        /// </summary>
        [JsonIgnore]
        public string Image => "ic_bank_item.png";
    }
}
