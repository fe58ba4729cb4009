namespace WelsaZa.ViewModels
{
    public enum WalletActiveTabType
    {
        CreditCards,
        BankAccounts,
        PersonalIDs,
    }

    public enum SlidingPanelMenuItemType
    {
        Launch,
        Edit,
        Share,
        View,
        CopyPassword,
        CopyUsername,
        CopyURL,
    }

    public enum PasswordPageType
    {
        None,
        Create,
        Edit,
        EditShare,
    }

    public enum CreditCardPageType
    {
        None,
        Create,
        Edit,
    }

    public enum BankAccountPageType
    {
        None,
        Create,
        Edit,
    }

    /// <summary>
    /// Holds both the page modes and the kinds of ID, as the personal ID page takes one of each.
    /// </summary>
    public enum PersonalIDsPageType
    {
        None,
        Create,
        Edit,
        DriverLicense,
        SocialSecurity,
        Passport,
        Membership,
    }

    public enum PinCodePageType
    {
        Create,
        Unlock,
    }
}
