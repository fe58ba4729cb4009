// Stand-in for the platform's alert and action sheet dialogs: a page's DisplayAlert and
// DisplayActionSheet reach the platform through MessagingCenter; here what the dialog shows is
// printed and it is answered as a user would, with the answer these settings name.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace WelsaZa.Platform.Stubs
{
    public static class PhoneDialogs
    {
        static bool subscribed;

        /// <summary>
        /// Whether alerts are answered with their accept button, else with cancel. Setting
        /// WELSAZA_ALERT_ANSWER=cancel turns it off.
        /// </summary>
        public static bool AcceptAlerts { get; set; } = !string.Equals(Environment.GetEnvironmentVariable("WELSAZA_ALERT_ANSWER"), "cancel", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The button action sheets are answered with; null picks the first button shown, the
        /// destructive and cancel buttons coming after the others.
        /// </summary>
        public static string ActionSheetAnswer { get; set; }

        public static AlertArguments LastAlert { get; private set; }

        public static ActionSheetArguments LastActionSheet { get; private set; }

        /// <summary>
        /// What each dialog showed, in the order they came.
        /// </summary>
        public static List<string> Shown { get; } = new List<string>();

        public static void Subscribe()
        {
            if (subscribed)
            {
                return;
            }
            subscribed = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(PhoneDialogs), Page.AlertSignalName, (page, arguments) => Answer(arguments));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(PhoneDialogs), Page.ActionSheetSignalName, (page, arguments) => Answer(arguments));
        }

        static void Answer(AlertArguments arguments)
        {
            LastAlert = arguments;
            // An alert with one button has only the cancel button, which is the answer.
            bool accept = AcceptAlerts && arguments.Accept != null;
            Show($"[alert] {arguments.Title}: {arguments.Message} [{string.Join("] [", new[] { arguments.Accept, arguments.Cancel }.Where(b => b != null))}] -> {(accept ? arguments.Accept : arguments.Cancel)}");
            arguments.SetResult(accept);
        }

        static void Answer(ActionSheetArguments arguments)
        {
            LastActionSheet = arguments;
            var buttons = (arguments.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { arguments.Destruction, arguments.Cancel }).Where(b => b != null).ToList();
            string answer = ActionSheetAnswer ?? buttons.FirstOrDefault();
            Show($"[action sheet] {arguments.Title}: [{string.Join("] [", buttons)}] -> {answer}");
            arguments.SetResult(answer);
        }

        static void Show(string text)
        {
            lock (Shown)
            {
                Shown.Add(text);
            }
            Console.WriteLine(text);
        }
    }
}
