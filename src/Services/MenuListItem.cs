using System;

namespace WelsaZa.Services
{
    /// <summary>
    /// A menu entry of the main page, sent with "SelectMenuListItem" to show its page.
    /// </summary>
    public class MenuListItem
    {
        public string Title { get; set; }
        public string IconSource { get; set; }
        public Type TargetType { get; set; }
        public bool CounterVisible { get; set; }
        public int CounterValue { get; set; }
        public bool Visible { get; set; } = true;
    }

    /// <summary>
    /// How the server sent the two-factor code, from the "sent" code of its reply.
    /// </summary>
    public enum TwoFactorAuthType
    {
        Undefined,
        Email,
        SMS,
        AutoCall,
        GA,
    }
}
