using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.AspNetCore.Builder;
using Splat;
using WelsaZa.Constants;
using WelsaZa.Platform.Stubs;
using WelsaZa.Server;
using WelsaZa.Services;
using WelsaZa.ViewModels;
using WelsaZa.Views;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelsaZa.Tests
{
    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }

    /// <summary>
    /// One server stand-in, one phone and one App for the whole run, as App and the Splat locator
    /// are global. Tests start from a page on top that they wait for, and make their own accounts.
    /// </summary>
    public class AppFixture : IDisposable
    {
        public const string TwoFactorEmail = "second.factor@example.com";

        public WebApplication Server { get; }
        public ServerState State { get; }
        public App App { get; }
        public ToastRecorder Dialogs { get; } = new ToastRecorder();

        public AppFixture()
        {
            Server = StandInServer.Build("http://127.0.0.1:0", new[] { TwoFactorEmail });
            Server.StartAsync().GetAwaiter().GetResult();
            State = StandInServer.StateOf(Server);
            ApiConstants.BaseAddress = Server.Urls.First().TrimEnd('/') + "/";

            var storage = Path.Combine(Path.GetTempPath(), "welsaza-tests-" + Guid.NewGuid().ToString("N"), "storage.json");
            Phone.Setup(storage);
            UserDialogs.Instance = Dialogs;
            App = Phone.CreateApp();
        }

        public T Service<T>() => Locator.Current.GetService<T>();

        /// <summary>
        /// Closes what is open and starts the app again, as a launch with the storage as it is now,
        /// once what the app was doing has ended.
        /// </summary>
        public async Task<Page> Restart()
        {
            await CloseModals();
            WaitUntilIdle();
            App.SendStart();
            return Phone.TopPage;
        }

        /// <summary>
        /// Leaves the app on the main page with nothing over it: modal pages closed, the pushed
        /// pages popped, the menu closed with no item chosen. So a test that failed half-way leaves
        /// no page or choice behind for the next.
        /// </summary>
        public async Task CloseModals()
        {
            var navigation = Application.Current.MainPage.Navigation;
            while (Phone.OnMainThread(() => navigation.ModalStack.Count) > 0)
                await Phone.OnMainThread(() => navigation.PopModalAsync(false));
            await Phone.OnMainThread(() => navigation.PopToRootAsync(false));
            Phone.OnMainThread(() =>
            {
                var main = Service<MainPage>();
                main.IsPresented = false;
                Descendants(main.Flyout).OfType<ListView>().Single().SelectedItem = null;
            });
        }

        /// <summary>
        /// A new account made through the account service, signed in and on the passwords page once
        /// it has loaded its list. The page is left first, so that it appears, and loads, anew.
        /// </summary>
        public async Task<string> SignUp(string password = "Secret-pass-1")
        {
            var email = $"user{Guid.NewGuid():N}@example.com";
            await CloseModals();
            Show(typeof(EmptyPage));
            Phone.WaitForPage<EmptyPage>();
            WaitUntilIdle();
            var passwords = Service<PasswordsViewModel>();
            var loading = false;
            PropertyChangedEventHandler onBusy = (sender, e) => loading |= e.PropertyName == nameof(passwords.IsBusy) && passwords.IsBusy;
            passwords.PropertyChanged += onBusy;
            try
            {
                await Service<AccountService>().Register(email, password);
                Service<SettingsService>().IsRegisteredUser = true;
                MessagingCenter.Send(Application.Current, "UpdateMasterPageLogin", email);
                Show(typeof(PasswordsPage));
                Phone.WaitForPage<PasswordsPage>();
                var end = DateTime.UtcNow.AddSeconds(2);
                WaitUntil(() => loading ? !passwords.IsBusy : DateTime.UtcNow > end, "the passwords page to load");
            }
            finally
            {
                passwords.PropertyChanged -= onBusy;
            }
            return email;
        }

        /// <summary>
        /// Shows the page as the detail of the main page, as the pages ask for it.
        /// </summary>
        public static void Show(Type page) => Phone.OnMainThread(() =>
            MessagingCenter.Send(Application.Current, "SelectMenuListItem", new MenuListItem { Title = page.Name, TargetType = page }));

        /// <summary>
        /// Taps the item of the main page's menu with this title.
        /// </summary>
        public void ChooseInMenu(string title) => Phone.OnMainThread(() =>
        {
            var main = Service<MainPage>();
            Descendants(main.Flyout).OfType<ListView>().Single().SelectedItem = main.MenuItems.Single(item => item.Title == title);
        });

        /// <summary>
        /// Notes, for each change of the list from now on, whether it came on the phone's main
        /// thread, where the views bound to the list are.
        /// </summary>
        public static List<bool> ChangesOnMainThread(INotifyCollectionChanged list)
        {
            var onMainThread = new List<bool>();
            list.CollectionChanged += (sender, e) => { lock (onMainThread) onMainThread.Add(Phone.IsMainThread); };
            return onMainThread;
        }

        /// <summary>
        /// Lays the page out at this size, as the phone does when it is turned.
        /// </summary>
        public static void Rotate(Page page, double width, double height) =>
            Phone.OnMainThread(() => page.Layout(new Rectangle(0, 0, width, height)));

        public static IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(element.LogicalChildren.ToArray().SelectMany(Descendants));

        /// <summary>
        /// Clicks the button with this text, as a finger does.
        /// </summary>
        public static void Click(Element root, string text) => Phone.OnMainThread(() =>
            Descendants(root).OfType<Button>().First(button => button.Text == text).SendClicked());

        /// <summary>
        /// Waits until what the pages started on the main thread (a list's load, the check for
        /// passwords shared with the user after it) has ended, so that it does not meet the next
        /// account or launch, such as settings cleared while it reads them.
        /// </summary>
        public static void WaitUntilIdle() => WaitUntil(() => Phone.IsIdle, "the app to finish what it was doing");

        public static void WaitUntil(Func<bool> condition, string what, int seconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!Holds(condition))
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException("Waited in vain for " + what + "; on top: " + Phone.Describe(Phone.TopPage));
                Phone.Sleep(TimeSpan.FromMilliseconds(20));
            }
        }

        /// <summary>
        /// Looks as the screen does, on the main thread. The pages fill their lists on worker
        /// threads, so a look that meets a change in progress counts as not yet.
        /// </summary>
        private static bool Holds(Func<bool> condition)
        {
            try
            {
                return Phone.OnMainThread(condition);
            }
            catch (Exception e) when (e is InvalidOperationException || e is ArgumentOutOfRangeException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            Server.StopAsync().GetAwaiter().GetResult();
        }
    }

    /// <summary>
    /// Takes the place of the dialogs package's instance, keeping what the user was shown.
    /// </summary>
    public class ToastRecorder : IUserDialogs
    {
        private readonly List<string> toasts = new List<string>();

        public string LastToast { get { lock (toasts) return toasts.LastOrDefault(); } }

        public IReadOnlyList<string> Toasts { get { lock (toasts) return toasts.ToList(); } }

        public void Clear() { lock (toasts) toasts.Clear(); }

        public void ShowLoading(string title = null) { }

        public void HideLoading() { }

        public IDisposable Toast(ToastConfig config)
        {
            lock (toasts) toasts.Add(config.Message);
            return null;
        }

        public void WaitForToast(string text, int seconds = 10) =>
            AppFixture.WaitUntil(() => Toasts.Contains(text), "the toast \"" + text + "\" (shown: " + string.Join(" / ", Toasts) + ")", seconds);
    }
}
