/*
 * Declares shared value sets and contracts across several namespaces: screen states, menu, row and
 * tile kinds, card types, share actions and states, and interfaces for a self-typed range and for
 * platform services. There is no logic here. Each enum numbers its members from zero in
 * declaration order, so inserting a member shifts the value of every later one.
 */
using System;

namespace WelsaZa.Controls.Examples
{
    public enum States
    {
        Loading,
        Normal,
        Error,
        NoInternet,
        NoData,
    }
}
namespace WelsaZa.Helpers
{
    /// <summary>
    /// The constraint makes each implementer name itself as T, so NewWithIndex returns the concrete
    /// range type rather than the interface.
    /// </summary>
    public interface IRange<T> where T : IRange<T>
    {
        string[] LocalizedNames { get; }
        Tuple<int, string> Current { get; }
        T NewWithIndex(int value);
    }
}
namespace WelsaZa.Models
{
    public enum BSPMenuItemType
    {
        Password,
        CreditCard,
        Unknown,
    }
    public enum RowItemType
    {
        Password,
        PopularSite,
        CreditCard,
        BankAccount,
        PersonalIDs,
        AddNewItem,
        AddNewSite,
        AddNewCreditCard,
        AddNewBankAccount,
        AddNewPersonalIDs,
        Stub,
        Unknown,
        PropertySetting,
        CheckBoxProperty,
        SelectProperty,
        Donate,
        Refresh,
        Connected,
        About,
        WatchTutorial,
    }
    /// <summary>
    /// The members and their order match RowItemType, so each name has the same integer value in
    /// both enums; adding a member to only one breaks that match.
    /// </summary>
    public enum TileItemType
    {
        Password,
        PopularSite,
        CreditCard,
        BankAccount,
        PersonalIDs,
        AddNewItem,
        AddNewSite,
        AddNewCreditCard,
        AddNewBankAccount,
        AddNewPersonalIDs,
        Stub,
        Unknown,
        PropertySetting,
        CheckBoxProperty,
        SelectProperty,
        Donate,
        Refresh,
        Connected,
        About,
        WatchTutorial,
    }
}
namespace WelsaZa.Models.JsonObjects
{
    /// <summary>
    /// Other comes first, so it is 0 and the default value of an unset CreditCardType.
    /// </summary>
    public enum CreditCardType
    {
        Other,
        Visa,
        MasterCard,
        AmericanExpress,
        Discover,
        Debit,
        Store,
        Credit,
    }
    public enum ShareAction
    {
        Accept,
        Reject,
    }
    public enum ShareState
    {
        Pending,
        Accepted,
        Rejected,
        Unshared,
        Exists,
    }
}
namespace WelsaZa.Platform
{
    public interface INotificationManager
    {
        /// <summary>
        /// With the plain EventHandler, handlers get only the sender and EventArgs, not the title
        /// or message.
        /// </summary>
        event EventHandler NotificationReceived;
        void Initialize();
        int ScheduleNotification(string title, string message);
        void ReceiveNotification(string title, string message);
    }
    public interface IPlatform
    {
        void CopyToClipboard(string text);
        Version GetVersion();
        string GetDeviceId();
        string GetOS();
        string GetPhoneModel();
        string GetPlatformName();
        void SetScreenshotsEnable(bool state);
        void OpenPlatformSettingsActivity();
        BrandConstants GetBrandConstants();
        void SimulateHomeClick();
        void ShowNotification();
    }
}
