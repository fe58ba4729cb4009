/*
 * Event data carrying a notification's title and message text.
 */
using System;

namespace WelsaZa.Platform
{
    public class NotificationEventArgs : EventArgs
    {
        public NotificationEventArgs() { }
        public string Title { get; set; }
        public string Message { get; set; }
    }
}
