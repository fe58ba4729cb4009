/*
 * Holds one personal identity record as string fields under short JSON keys. The record can be a
 * social security card, passport, membership card or driver licence. Dates are kept as
 * "yyyy-MM-dd" text, and each ForBind property converts one of them to and from DateTime so a date
 * control can edit the stored string. PersonalType picks which group of fields applies and,
 * through Image, which icon is shown.
 */
using System;
using System.Globalization;

using Newtonsoft.Json;


namespace WelsaZa.Models.JsonObjects
{
    /// <summary>
    /// OptIn means only members marked JsonProperty are read or written. The ForBind, Title and
    /// Image properties are also marked JsonIgnore, and the static DefaultDateTime is never
    /// serialized.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PersonalIDsEntry : BaseEntry
	{
        /// <summary>
        /// Image matches "tdl", "tss", "tp" and "tm". Any other value, null included, falls through
        /// to the membership icon.
        /// </summary>
        [JsonProperty("personal_type")]
        public string PersonalType { get; set; }

        [JsonProperty("ss_number")]
        public string SocialSecurityNumber { get; set; }
		
        [JsonProperty("ss_country")]
        public string SocialSecurityCountry { get; set; }
		
        [JsonProperty("ss_notes")]
        public string SocialSecurityNotes { get; set; }


		[JsonProperty("p_number")]
        public string PassportNumber { get; set; }
		
        [JsonProperty("pn")]
        public string PassportNationality { get; set; }

        /// <summary>
        /// Text set through PassportDateOfBirthForBind has the "yyyy-MM-dd" form. A value written
        /// in any other form makes that getter throw.
        /// </summary>
        [JsonProperty("pdb")]
        public string PassportDateOfBirth { get; set; }

        [JsonProperty("pbp")]
        public string PassportPlaceOfBirth { get; set; }

        [JsonProperty("piss")]
        public string PassportIssuedOn { get; set; }

        [JsonProperty("pexp")]
        public string PassportExpiresOn { get; set; }


		[JsonProperty("mc_title")]
        public string MembershipTitle { get; set; }
		
        [JsonProperty("mc_number")]
        public string MembershipNumber { get; set; }
		
        [JsonProperty("mcexp")]
        public string MembershipExpiresOn { get; set; }
		
        [JsonProperty("mc_notes")]
        public string MembershipNotes { get; set; }


		[JsonProperty("fn")]
        public string PersonalFirstName { get; set; }
		
        [JsonProperty("ln")]
        public string PersonalLastName { get; set; }


		[JsonProperty("dl")]
        public string DriverLicenseNumber { get; set; }
		
        [JsonProperty("dpr")]
        public string DriverLicenseProvince { get; set; }

		[JsonProperty("dbd")]
        public string DriverLicenseDateOfBirth { get; set; }

        [JsonProperty("exp")]
        public string DriverLicenseExpirationDate { get; set; }

		[JsonProperty("iss")]
        public string DriverLicenseIssuedDate { get; set; }


		[JsonProperty("LastUsed")]
        public long LastUsed { get; set; }

        [JsonProperty("cnt")]
        public int Cnt { get; set; }

        [JsonProperty("created")]
        public long Created { get; set; }

        /// <summary>
        /// A null or empty stored string reads back as DateTime.Now, and reading does not store it,
        /// so the field stays blank until the setter runs. Otherwise ParseExact needs exactly
        /// "yyyy-MM-dd", such as "1985-03-07", and throws FormatException for anything else. The
        /// setter keeps only the date, so 1985-03-07 14:30 is stored as "1985-03-07".
        /// </summary>
        [JsonIgnore]
        public DateTime DriverLicenseDateOfBirthForBind
        {
            get
            {
                if (String.IsNullOrEmpty(this.DriverLicenseDateOfBirth))
                {
                    return DateTime.Now;
                }

                return DateTime.ParseExact(DriverLicenseDateOfBirth, "yyyy-MM-dd", null);
            }
            set => this.DriverLicenseDateOfBirth = value.ToString("yyyy-MM-dd", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Same conversion as DriverLicenseDateOfBirthForBind: blank reads as now and other text
        /// must match "yyyy-MM-dd".
        /// </summary>
        [JsonIgnore]
        public DateTime DriverLicenseExpirationDateForBind
        {
            get
            {
                if (String.IsNullOrEmpty(this.DriverLicenseExpirationDate))
                {
                    return DateTime.Now;
                }

                return DateTime.ParseExact(DriverLicenseExpirationDate, "yyyy-MM-dd", null);
            }
            set => this.DriverLicenseExpirationDate = value.ToString("yyyy-MM-dd", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Same pattern; a blank issue date shows as today until a value is set.
        /// </summary>
        [JsonIgnore]
        public DateTime DriverLicenseIssuedDateForBind
        {
            get
            {
                if (String.IsNullOrEmpty(this.DriverLicenseIssuedDate))
                {
                    return DateTime.Now;
                }

                return DateTime.ParseExact(DriverLicenseIssuedDate, "yyyy-MM-dd", null);
            }
            set => this.DriverLicenseIssuedDate = value.ToString("yyyy-MM-dd", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Reads PassportDateOfBirth with the same exact pattern, so a hand-entered "07/03/1985"
        /// would throw on read.
        /// </summary>
        [JsonIgnore]
        public DateTime PassportDateOfBirthForBind
        {
            get
            {
                if (String.IsNullOrEmpty(this.PassportDateOfBirth))
                {
                    return DateTime.Now;
                }

                return DateTime.ParseExact(PassportDateOfBirth, "yyyy-MM-dd", null);
            }
            set => this.PassportDateOfBirth = value.ToString("yyyy-MM-dd", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Same blank-as-now and exact-pattern rules for the passport issue date.
        /// </summary>
        [JsonIgnore]
        public DateTime PassportIssuedOnForBind
        {
            get
            {
                if (String.IsNullOrEmpty(this.PassportIssuedOn))
                {
                    return DateTime.Now;
                }

                return DateTime.ParseExact(PassportIssuedOn, "yyyy-MM-dd", null);
            }
            set => this.PassportIssuedOn = value.ToString("yyyy-MM-dd", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Same rules for the passport expiry date.
        /// </summary>
        [JsonIgnore]
        public DateTime PassportExpiresOnForBind
        {
            get
            {
                if (String.IsNullOrEmpty(this.PassportExpiresOn))
                {
                    return DateTime.Now;
                }

                return DateTime.ParseExact(PassportExpiresOn, "yyyy-MM-dd", null);
            }
            set => this.PassportExpiresOn = value.ToString("yyyy-MM-dd", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Same rules for the membership expiry date.
        /// </summary>
        [JsonIgnore]
        public DateTime MembershipExpiresOnForBind
        {
            get
            {
                if (String.IsNullOrEmpty(this.MembershipExpiresOn))
                {
                    return DateTime.Now;
                }

                return DateTime.ParseExact(MembershipExpiresOn, "yyyy-MM-dd", null);
            }
            set => this.MembershipExpiresOn = value.ToString("yyyy-MM-dd", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Null parts concatenate as empty, so a record with only a first name yields that name
        /// plus a trailing space, and one with neither name yields a single space.
        /// </summary>
        [JsonIgnore]
        public string Title => this.PersonalFirstName + " " + this.PersonalLastName;

        [JsonIgnore]
        public string Image
        {
            get
            {
                // The switch compares with ordinal, case-sensitive equality, so "TDL" falls to the
                // default icon.
                switch (this.PersonalType)
                {
                    case "tdl": return "ic_driver_license_item.png";
                    case "tss": return "ic_social_security_item.png";
                    case "tp": return "ic_passport_item.png";
                    case "tm": return "ic_membership_item.png";
                    default: return "ic_membership_item.png";
                }
            }
        }

        public static DateTime DefaultDateTime = new DateTime(1900, 1, 1);
    }
}
