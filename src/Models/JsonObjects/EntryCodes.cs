namespace WelsaZa.Models.JsonObjects
{
    /// <summary>
    /// Entry types by the names the services use; the values are BaseEntry's Type constants.
    /// </summary>
    public static class BaseType
    {
        public const int Password = BaseEntry.TypePassword;
        public const int CreditCard = BaseEntry.TypeCard;
        public const int SettingsUser = BaseEntry.TypeUserSettings;
        public const int BankAccount = BaseEntry.TypeBankAccount;
        public const int PersonalIDs = BaseEntry.TypePersonalIDs;
    }

    /// <summary>
    /// Entry actions by the names the services use; the values are BaseEntry's Action constants.
    /// </summary>
    public static class BaseAction
    {
        public const int Normal = BaseEntry.ActionCreate;
        public const int Deleted = BaseEntry.ActionDelete;
    }

    /// <summary>
    /// An accepted shared password becomes an ordinary password item of its recipient.
    /// </summary>
    public static class DirItemType
    {
        public const int Item = BaseEntry.TypePassword;
    }
}
