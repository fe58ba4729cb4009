/*
 * Stores a payment card entry and checks user input through a nested Builder. The builder fills
 * one CreditCardEntry field by field and throws CreditCardException when a title, cardholder name
 * or card number fails its check. Card hands back that same instance. CardholderName is an
 * unserialized view over FirstName and LastName.
 */
using System;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using WelsaZa.Exceptions;
using WelsaZa.Helpers;

namespace WelsaZa.Models.JsonObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CreditCardEntry : BaseEntry
    {
        /// <summary>
        /// String fields start empty rather than null. DeserializeFromString ignores JSON nulls, so
        /// these stay empty when a parsed value is null.
        /// </summary>
        [JsonProperty("title")]
        public string Title { get; set; } = string.Empty;

        [JsonProperty("card_first_name")]
        public string FirstName { get; set; } = string.Empty;

        [JsonProperty("card_last_name")]
        public string LastName { get; set; } = string.Empty;

        [JsonProperty("card_number")]
        public string CardNumber { get; set; } = string.Empty;

        [JsonProperty("card_seccode")]
        public string CardSecCode { get; set; }

        [JsonProperty("card_expire_month")]
        public int ExpireMonthInt { get; set; }

        [JsonProperty("card_expire_year")]
        public int ExpireYearInt { get; set; }

        [JsonProperty("card_type")]
        public int CardTypeInt { get; set; }

        [JsonProperty("lastUsed")]
        public long LastUsed { get; set; }

        [JsonProperty("reqMaster")]
        public bool ReqMaster { get; set; }

        [JsonProperty("cnt")]
        public int Count { get; set; }

        [JsonProperty("created")]
        public long Created { get; set; }

        /// <summary>
        /// Joins the two name parts only when both are present. A card with just a first name
        /// reports an empty cardholder.
        /// </summary>
        [JsonIgnore]
        public string CardholderName
        {
            get
            {
                return string.IsNullOrEmpty(FirstName) || string.IsNullOrEmpty(LastName)
                    ? string.Empty
                    : $"{FirstName} {LastName}";
            }
            // Empty input clears both parts. One word replaces only FirstName and keeps LastName.
            // Two words set both, so "Ann Lee" gives Ann and Lee. Three or more words change
            // nothing.
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    FirstName = LastName = string.Empty;
                }
                else
                {
                    var nameParts = value.Trim().Split(' ');
                    if (nameParts.Length == 1)
                        FirstName = nameParts[0];
                    if (nameParts.Length == 2)
                    {
                        FirstName = nameParts[0];
                        LastName = nameParts[1];
                    }
                }
            }
        }
        /// <summary>
        /// Call the setters in any order, then call Card. Each setter writes straight into the
        /// instance Card returns, so calls made after Card still change that card.
        /// </summary>
        public class Builder
        {
            private readonly CreditCardEntry creditCardEntry = new CreditCardEntry();

            public Builder SetTitle(string title)
            {
                if (string.IsNullOrWhiteSpace(title))
                    throw new CreditCardException(CreditCardException.Errors.AllFieldsRequired);
                creditCardEntry.Title = title.Trim();
                return this;
            }

            public Builder SetHolderName(string cardholderName)
            {
                // After trimming, the name must be exactly two runs of ASCII letters separated by
                // one space. Hyphens, accents or a middle name fail with InvalidCardholder.
                var match = cardholderName.Trim().Let(s => new Regex("^([A-Za-z]+) ([A-Za-z]+)$").Match(s) );
                if(!match.Success) throw new CreditCardException(CreditCardException.Errors.InvalidCardholder);
                
                creditCardEntry.FirstName = match.Groups[1].Value;
                creditCardEntry.LastName = match.Groups[2].Value;
                return this;
            }

            public Builder SetNumber(string cardNumberInput, CreditCardType creditCardType)
            {
                var cardNumber = cardNumberInput.Trim();
                // Each known type checks its leading digit and total length. American Express
                // needs 15 digits starting with 3. Visa, MasterCard and Discover need 16 digits
                // starting with 4, 5 and 6. Any other type only has to contain a digit.
                if(creditCardType == CreditCardType.AmericanExpress && !Regex.IsMatch(cardNumber, "^3\\d{14}$"))
                    throw new CreditCardException(CreditCardException.Errors.InvalidCardNumber);
                if (creditCardType == CreditCardType.Visa && !Regex.IsMatch(cardNumber, "^4\\d{15}$"))
                    throw new CreditCardException(CreditCardException.Errors.InvalidCardNumber);
                if (creditCardType == CreditCardType.MasterCard && !Regex.IsMatch(cardNumber, "^5\\d{15}$"))
                    throw new CreditCardException(CreditCardException.Errors.InvalidCardNumber);
                if (creditCardType == CreditCardType.Discover && !Regex.IsMatch(cardNumber, "^6\\d{15}$"))
                    throw new CreditCardException(CreditCardException.Errors.InvalidCardNumber);
                if (!Regex.IsMatch(cardNumber, "\\d+"))
                    throw new CreditCardException(CreditCardException.Errors.InvalidCardNumber);

                creditCardEntry.CardNumber = cardNumber;
                // The type enum is stored as its integer code under card_type.
                creditCardEntry.CardTypeInt = (int)creditCardType;
                return this;
            }

            /// <summary>
            /// Month and year are stored as given, with no range check.
            /// </summary>
            public Builder SetExpire(int expireMonth, int expireYear)
            {
                creditCardEntry.ExpireMonthInt = expireMonth;
                creditCardEntry.ExpireYearInt = expireYear;
                return this;
            }

            /// <summary>
            /// Blank input keeps the current code, which is null on a new builder, instead of
            /// throwing, so the security code is optional.
            /// </summary>
            public Builder SetSecureCode(string cardSecCodeInput)
            {
                if(string.IsNullOrEmpty(cardSecCodeInput))
                    return this;
                creditCardEntry.CardSecCode = cardSecCodeInput.Trim();
                return this;
            }

            /// <summary>
            /// Returns the builder's single instance rather than a copy.
            /// </summary>
            public CreditCardEntry Card()
            {
                return creditCardEntry;
            }
        }
    }
}
