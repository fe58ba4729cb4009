/*
 * Drives the shared app through its browser and development pages. Each test signs up a fresh
 * account, saves entries through the data service as another device would, opens a page from the
 * main menu and waits on what the screen shows before asserting. Browser tests check that the
 * login sheet matches saved logins by host, fills a chosen login through the web view's script,
 * and goes back to the previous site. Development tests press buttons and read menu counters,
 * toasts, stored settings and theme dictionaries. Tests that flip a stored setting restore it in
 * finally, since the app and storage outlive each test.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using WelsaZa.Controls;
using WelsaZa.Dev.ViewModels;
using WelsaZa.Dev.Views;
using WelsaZa.Models;
using WelsaZa.Models.JsonObjects;
using WelsaZa.Platform.Stubs;
using WelsaZa.Services;
using WelsaZa.ViewModels;
using WelsaZa.Views;
using Xamarin.Forms;
using Xunit;

namespace WelsaZa.Tests
{
    /// <summary>
    /// Joins the "App" collection so every test here gets the one fixture, with its server, app and
    /// storage, that the other app tests use.
    /// </summary>
    [Collection("App")]
    public class BrowserDevTests
    {
        private readonly AppFixture fixture;

        public BrowserDevTests(AppFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Resolved from the locator on each use, so it is the same data service the app's own
        /// pages use.
        /// </summary>
        private DataService Data => fixture.Service<DataService>();

        [Fact]
        public async Task LoadedSiteListsItsLoginAndFillsTheChosenOne()
        {
            await fixture.SignUp();
            // The password holds a double quote, which must come through escaped in the script
            // that fills the page.
            await SavePasswords(("https://mail.example.org/login", "alice", "pa\"ss-1"));

            var page = await Open("https://mail.example.org/login");

            Assert.Contains("Row: Label: alice", Phone.VisibleTexts(page));
            Select(page, Assert.Single(page.ViewModel.BSPMenuItems));
            // The expected text is ("alice", "pa\"ss-1"); so the quote in the password reaches the
            // web view backslash-escaped, not closing the string early.
            AppFixture.WaitUntil(() => PhoneWebView.LastScript?.Contains("(\"alice\", \"pa\\\"ss-1\");") == true, "the login filled in");
        }

        [Fact]
        public async Task SheetListsOnlyTheSavedLoginsOfTheLoadedHost()
        {
            await fixture.SignUp();
            await SavePasswords(
                ("https://shop.example.com/account", "first", "p1"),
                ("http://shop.example.com/", "second", "p2"),
                ("https://www.shop.example.com/", "sub-domain", "p3"),
                ("https://other.example.net/", "elsewhere", "p4"));

            var page = await Open("https://shop.example.com/cart");

            // Only the exact host matches, whatever the scheme or path: the http entry counts,
            // while the www sub-domain and the other site do not.
            Assert.Equal(new[] { "first", "second" }, page.ViewModel.BSPMenuItems.Select(p => p.OpenData).OrderBy(p => p));
            Assert.DoesNotContain("Label: No saved logins for this site", Phone.VisibleTexts(page));
        }

        [Fact]
        public async Task SiteWithoutSavedLoginsSaysNoneWasFound()
        {
            await fixture.SignUp();
            await SavePasswords(("https://other.example.net/", "elsewhere", "p4"));

            var page = await Open("https://nothing.example.com/");

            Assert.Empty(page.ViewModel.BSPMenuItems);
            Assert.Contains("Label: No saved logins for this site", Phone.VisibleTexts(page));
            // A sheet still showing its searching text would mean the empty result had not
            // replaced the loading layout.
            Assert.DoesNotContain("Label: Searching...", Phone.VisibleTexts(page));
        }

        [Fact]
        public async Task BackGoesBackToTheSiteBefore()
        {
            await fixture.SignUp();
            await SavePasswords(("https://first.example.org/", "alice", "p1"));
            var page = await Open("https://first.example.org/");
            await page.ViewModel.OpenUrl("https://second.example.org/");
            // The sheet must have moved to the second site first, so going back has a page to
            // return to.
            WaitForSheet(page, "second.example.org");

            // The back press must be handled, which is what the true result asserts; otherwise the
            // app could leave the browser page.
            Assert.True(Phone.OnMainThread(() => Application.Current.MainPage.SendBackButtonPressed()));

            WaitForSheet(page, "first.example.org");
            Assert.Equal("alice", Assert.Single(page.ViewModel.BSPMenuItems).OpenData);
            // Back moved the web view, not the navigation, so the browser page itself stays on
            // top.
            Assert.Same(page, Phone.TopPage);
        }

        [Fact]
        public async Task LoginAndLoadDataShowsTheAccountsData()
        {
            var email = await fixture.SignUp("Dev-pass-1");
            await Save(("https://mail.example.org/", "alice", "p1"));
            var page = await OpenDevelopment();
            Type(page, "Email", email);
            Type(page, "Password", "Dev-pass-1");

            LogInFromDevelopment(page, email);

            // The menu counter is updated from the loaded data, so one password shows the login
            // reached the account's entries.
            Assert.Equal(1, Counter("Passwords"));
            Assert.Equal("alice", Assert.Single(await Data.GetPasswordEntries()).Username);
        }

        [Fact]
        public async Task CachedLoginReplaysTheFirstLoad()
        {
            var storage = fixture.Service<StorageService>();
            var email = await fixture.SignUp("Dev-pass-1");
            await Save(("https://mail.example.org/", "alice", "p1"));
            var page = await OpenDevelopment();
            Type(page, "Email", email);
            Type(page, "Password", "Dev-pass-1");
            try
            {
                // Emptied first so the first login stores a fresh load rather than replaying one
                // from an earlier test.
                storage.DevDataCache = "";
                Switch(page).IsToggled = true;
                Assert.True(storage.DevCacheEnabled);
                LogInFromDevelopment(page, email);
                // Saved after the first login, so it is on the server but not in the cached load.
                await Save(("https://new.example.org/", "bob", "p2"));

                LogInFromDevelopment(page, email);

                // Still one password and only alice: the second login replayed the cache instead
                // of fetching bob's entry.
                Assert.Equal(1, Counter("Passwords"));
                Assert.Equal("alice", Assert.Single(await Data.GetPasswordEntries()).Username);
            }
            finally
            {
                // The setting and caches live in the shared storage; leaving them set would make
                // later logins in other tests replay this account's data.
                Switch(page).IsToggled = false;
                storage.DevDataCache = "";
                storage.DevSaltCache = "";
            }
        }

        [Fact]
        public async Task CreateCommandsSaveTestPasswordsCardsAndIDs()
        {
            await fixture.SignUp();
            var page = await OpenDevelopment();
            Type(page, "How many of each", "1");

            foreach (var button in new[] { "Create passwords", "Create credit cards", "Create personal IDs" })
            {
                // Cleared before each click so the wait below meets the toast of this button, not
                // an earlier one.
                fixture.Dialogs.Clear();
                AppFixture.Click(page, button);
                fixture.Dialogs.WaitForToast("");
            }

            await Data.GetData();
            Assert.Equal(1, Counter("Passwords"));
            // With one of each, the wallet counts the credit card and the personal ID together.
            Assert.Equal(2, Counter("Wallet"));
            Assert.Single(await Data.GetCreditCardEntries());
        }

        [Fact]
        public async Task DeveloperButtonsOpenTheirPages()
        {
            await fixture.SignUp();
            var page = await OpenDevelopment();
            var pages = new Dictionary<string, Type>
            {
                ["Passwords"] = typeof(PasswordsPage),
                ["Wallet"] = typeof(WalletPage),
                ["Browser"] = typeof(BrowserPage),
                ["Sliding panel"] = typeof(SlidingPanelDevPage),
                ["Design"] = typeof(DesignDevPage),
                ["Tile view"] = typeof(TileViewDevPage),
                ["Icon view"] = typeof(IconViewDevPage),
                ["Draft"] = typeof(DraftDevPage),
                ["Secure password"] = typeof(SecurePasswordDevPage),
                ["Navigation bar"] = typeof(NavigationBarTestPage),
            };

            // Each button leaves the development page, so the page is closed and opened again
            // before the next button is pressed.
            foreach (var (button, pageType) in pages)
            {
                AppFixture.Click(page, button);
                Phone.WaitForPage(pageType, TimeSpan.FromSeconds(5));
                await fixture.CloseModals();
                page = await OpenDevelopment();
            }
        }

        [Fact]
        public async Task DesignSwitchChangesToTheDarkTheme()
        {
            await fixture.SignUp();
            AppFixture.Click(await OpenDevelopment(), "Design");
            var design = Phone.WaitForPage<DesignDevPage>();
            var dark = Switch(design);
            try
            {
                dark.IsToggled = true;

                Assert.True(fixture.Service<StorageService>().DarkTheme);
                // The app swaps its single merged dictionary for the chosen theme, so exactly one
                // is expected.
                Assert.IsType<DarkTheme>(Assert.Single(Application.Current.Resources.MergedDictionaries));
            }
            finally
            {
                // Switched back in finally so later tests meet the light theme even if an
                // assertion above fails.
                dark.IsToggled = false;
            }
            Assert.IsType<LightTheme>(Assert.Single(Application.Current.Resources.MergedDictionaries));
        }

        [Fact]
        public void DatePickerCarriesItsNullableDateBothWaysAndKeepsItsFormat()
        {
            var picker = new CustomDatePicker { Format = "yyyy-MM-dd" };
            picker.SetBinding(CustomDatePicker.NullableDateProperty, nameof(DateHolder.When));
            // A first context is replaced by a second, so the binding must follow the change of
            // context; with When null the picker shows "..." in place of its format.
            picker.BindingContext = new DateHolder();
            var holder = new DateHolder();
            picker.BindingContext = holder;
            Assert.Equal("...", picker.Format);

            // Setting the model's date must bring back the format the picker was given.
            holder.When = new DateTime(2030, 5, 17);
            AppFixture.WaitUntil(() => picker.Date == new DateTime(2030, 5, 17), "the model's date on the picker");
            Assert.Equal("yyyy-MM-dd", picker.Format);

            // The binding is two-way: a date picked on the control writes into the model's
            // nullable property.
            picker.Date = new DateTime(2031, 1, 2);
            Assert.Equal(new DateTime(2031, 1, 2), holder.When);
        }

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        private class DateHolder : INotifyPropertyChanged
        {
            private DateTime? when;
            public event PropertyChangedEventHandler PropertyChanged;
            public DateTime? When { get => when; set { when = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(When))); } }
        }

        [Fact]
        public async Task TileViewShowsThePopularSitesAndTellsTheTappedOne()
        {
            await fixture.SignUp();
            AppFixture.Click(await OpenDevelopment(), "Tile view");
            var tiles = Phone.WaitForPage<TileViewDevPage>();
            var viewModel = (TileViewModel)tiles.BindingContext;
            // More than one tile means the list has loaded past any first item, so a popular site
            // can be found.
            AppFixture.WaitUntil(() => viewModel.TileItems.Count > 1, "the tiles");

            var site = viewModel.TileItems.First(p => p.ItemType == TileItemType.PopularSite);
            Assert.Contains(Phone.VisibleTexts(tiles), t => t.Contains(site.Title));
            fixture.Dialogs.Clear();
            var collection = AppFixture.Descendants(tiles).OfType<CollectionView>().Single();
            // Setting the selection stands for a tap; the page answers with a toast carrying the
            // site's title.
            collection.SelectedItem = site;
            fixture.Dialogs.WaitForToast(site.Title);
        }

        /// <summary>
        /// Saves the passwords on the server, as another device of the account would.
        /// </summary>
        private async Task Save(params (string url, string username, string password)[] entries)
        {
            // Created one by one on the server; the app only holds them after its data is loaded
            // again.
            foreach (var (url, username, password) in entries)
                await Data.CreatePassword(new PasswordEntry { Guid = Guid.NewGuid(), Title = username, Url = url, Username = username, Password = password });
        }

        /// <summary>
        /// Saves the passwords and loads the account's data again, so that the app holds them.
        /// </summary>
        private async Task SavePasswords(params (string url, string username, string password)[] entries)
        {
            await Save(entries);
            await Data.GetData();
        }

        /// <summary>
        /// Shows the browser, then opens the address in it (Launch from a password's menu is the
        /// password tests' part). Returns once the sheet shows the site's logins or that there are none.
        /// </summary>
        private async Task<BrowserPage> Open(string url)
        {
            fixture.ChooseInMenu("Browser");
            var page = Phone.WaitForPage<BrowserPage>();
            await page.ViewModel.OpenUrl(url);
            // The sheet names the host of the address, so waiting on the host ties the wait to
            // this site and not the one shown before.
            WaitForSheet(page, new Uri(url).Host);
            return page;
        }

        /// <summary>
        /// Waits until the sheet has finished with the site: it lists the logins, its loading and
        /// "none" layouts hidden, or it has faded out its loading and faded in that there are none.
        /// </summary>
        private static void WaitForSheet(BrowserPage page, string host)
        {
            var loading = page.FindByName<View>("LoadingStackLayout");
            var none = page.FindByName<View>("NotFoundStackLayout");
            // Either the logins are listed with both other layouts hidden, or the none layout is
            // visible and its fade-in and the loading fade-out have ended; the near 1 and near 0
            // bounds let the animations' last values count as done.
            AppFixture.WaitUntil(() => Phone.VisibleTexts(page).Contains("Label: " + host)
                && ((!loading.IsVisible && !none.IsVisible) || (none.IsVisible && none.Opacity > 0.99 && loading.Opacity < 0.01)), "the sheet of " + host);
        }

        /// <summary>
        /// Selecting the row stands for a tap on it in the sliding panel.
        /// </summary>
        private static void Select(BrowserPage page, BSPMenuItem item) =>
            page.FindByName<ListView>("SlidingPanelListView").SelectedItem = item;

        private async Task<DevelopmentPage> OpenDevelopment()
        {
            await fixture.CloseModals();
            fixture.ChooseInMenu("Development");
            return Phone.WaitForPage<DevelopmentPage>();
        }

        private void LogInFromDevelopment(DevelopmentPage page, string email)
        {
            fixture.Dialogs.Clear();
            AppFixture.Click(page, "Log in and load data");
            // The development page's toast carries the email once the login and load have ended.
            fixture.Dialogs.WaitForToast(email);
        }

        /// <summary>
        /// Single throws if no menu item, or more than one, has this title.
        /// </summary>
        private int Counter(string title) => fixture.Service<MainPage>().MenuItems.Single(p => p.Title == title).CounterValue;

        /// <summary>
        /// Needs exactly one entry with this placeholder on the page.
        /// </summary>
        private static void Type(Page page, string placeholder, string text) =>
            AppFixture.Descendants(page).OfType<Entry>().Single(p => p.Placeholder == placeholder).Text = text;

        /// <summary>
        /// Needs exactly one switch on the page; a second would make this throw.
        /// </summary>
        private static Switch Switch(Page page) => AppFixture.Descendants(page).OfType<Switch>().Single();
    }
}
