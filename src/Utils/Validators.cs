using System;
using WelsaZa.Helpers;
using WelsaZa.Models.JsonObjects;

namespace WelsaZa.Utils
{
    public static class EmailValidator
    {
        public static bool IsValidEmail(string value) => Validator.IsValidEmail(value);
    }

    public static class TimeUtils
    {
        public static long GetCurrentUnixTimestampSeconds() => TimeConverter.DateTimeToUnixTimestamp(DateTime.UtcNow);
    }

    /// <summary>
    /// The character sets and length of a generated password: the same choices as the stored
    /// generator settings.
    /// </summary>
    public class PasswordComplexityOptions : PasswordGeneratorSettingsEntry
    {
    }
}
