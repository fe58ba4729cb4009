/*
 * Tests the passwords list, adding, editing and deleting entries, each tile's menu and the
 * password generator by driving the running app through its pages and view models. Each test signs
 * up a new account with SignUpWith, which stores the given entries through DataService and
 * refreshes the tile view until their tiles show. The tests then tap tiles, choose menu items or
 * execute view-model commands. Loads and saves finish on other threads, so every check that
 * follows an action waits through AppFixture.WaitUntil. Results are read back both from the screen
 * (tile titles, visible texts, toasts, clipboard) and from storage through StoredPasswords, which
 * reloads the data before reading the entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using WelsaZa.Controls;
using WelsaZa.Localization;
using WelsaZa.Models.JsonObjects;
using WelsaZa.Platform.Stubs;
using WelsaZa.Services;
using WelsaZa.ViewModels;
using WelsaZa.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace WelsaZa.Tests
{
    /// <summary>
    /// Joins the xUnit "App" collection, so this class shares the AppFixture with the other classes
    /// in that collection and does not run in parallel with them.
    /// </summary>
    [Collection("App")]
    public class PasswordTests
    {
        private readonly AppFixture fixture;

        /// <summary>
        /// xUnit passes in the collection's fixture; every helper below reaches the app's services
        /// and pages through it.
        /// </summary>
        public PasswordTests(AppFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Resolved from the fixture on each access instead of being cached in a field.
        /// </summary>
        private PasswordsViewModel Passwords => fixture.Service<PasswordsViewModel>();

        private DataService Data => fixture.Service<DataService>();

        [Fact]
        public async Task ListShowsThePasswordsAndTheSearchFiltersThem()
        {
            // Started before sign-up so the first load is recorded too; for each change of the
            // rows it notes whether that change came on the main thread, and the end of the test
            // checks the record.
            var rowsChanged = AppFixture.ChangesOnMainThread(Passwords.PasswordListRows);
            var page = await SignUpWith(Entry("Mail box", "https://mail.example.com/"), Entry("Shop", "https://shop.example.com/"));

            // The add tile's place in the list is not asserted, so the titles are sorted first: t
            // != add_new is false only for the add tile, and false sorts before true, which puts
            // it first with the other titles following alphabetically.
            Assert.Equal(new[] { AppResources.add_new, "Mail box", "Shop" }, TileTitles(page.PasswordsTileViewControl).OrderBy(t => t != AppResources.add_new).ThenBy(t => t));
            // The side menu's counter counts the two stored entries; the add tile is not counted.
            Assert.Equal(2, fixture.Service<MainPage>().MenuItems.First(i => i.Title == "Passwords").CounterValue);

            // Setting the text of the first search bar stands in for typing. The filtering
            // finishes later, so the test waits for Shop's tile to go before it compares the
            // titles.
            AppFixture.Descendants(page).OfType<SearchBar>().First().Text = "mail";
            AppFixture.WaitUntil(() => !TileTitles(page.PasswordsTileViewControl).Contains("Shop"), "the search to leave out Shop");
            Assert.Equal(new[] { AppResources.add_new, "Mail box" }, TileTitles(page.PasswordsTileViewControl));

            // Turned to landscape and back, the tiles are laid out as they were.
            var tiles = page.PasswordsTileViewControl;
            // The portrait layout is kept so that it can be compared after the round trip.
            var (perRow, tileWidth) = (tiles.RowItemsCount, tiles.RowItemWidth);
            // Passing the screen height as the width turns the page to landscape; a wider page
            // fits more tiles in a row, which the wait below relies on.
            AppFixture.Rotate(page, PhoneDeviceInfo.ScreenHeight, PhoneDeviceInfo.ScreenWidth);
            AppFixture.WaitUntil(() => tiles.RowItemsCount > perRow, "the landscape layout");
            AppFixture.Rotate(page, PhoneDeviceInfo.ScreenWidth, PhoneDeviceInfo.ScreenHeight);
            // Back in portrait, both the count per row and the tile width must return to their
            // earlier values.
            AppFixture.WaitUntil(() => tiles.RowItemsCount == perRow && tiles.RowItemWidth == tileWidth, "the portrait layout as before");

            // Leaving the page empties its rows; every change of the rows came on the main thread.
            AppFixture.Show(typeof(EmptyPage));
            Phone.WaitForPage<EmptyPage>();
            AppFixture.WaitUntil(() => Passwords.PasswordListRows.Count == 0, "the rows to be emptied");
            // rowsChanged is read under its own lock, since changes may still be appended from
            // another thread. A single false entry means one change came off the main thread.
            lock (rowsChanged)
                Assert.DoesNotContain(false, rowsChanged);
        }

        [Fact]
        public async Task PopularSiteOpensAPrefilledPageAndSaveStoresTheEntry()
        {
            var page = await SignUpWith();
            var passwordPage = OpenAddPage(page, "Mail");
            var entry = ViewModelOf(passwordPage).PasswordEntry;
            // Choosing the popular site fills in its title and URL.
            Assert.Equal(("Mail", "https://mail.example.com/"), (entry.Title, entry.Url));
            Assert.Contains("Label: " + AppResources.add_password, Phone.VisibleTexts(passwordPage));

            entry.Password = "Mail-pass-1";
            ViewModelOf(passwordPage).SaveCommand.Execute(null);

            // The toast joins the two resource texts with one space.
            fixture.Dialogs.WaitForToast(AppResources.successfully + ' ' + AppResources.saved);
            WaitForTiles(Phone.WaitForPage<PasswordsPage>(), "Mail");
            // Assert.Single fails unless exactly one entry is stored, and it returns that entry.
            var stored = Assert.Single(await StoredPasswords());
            Assert.Equal(("Mail", "https://mail.example.com/", "Mail-pass-1"), (stored.Title, stored.Url, stored.Password));
        }

        [Fact]
        public async Task AddNewSiteOpensAnEmptyPageAndSaveStoresTheEntry()
        {
            var page = await SignUpWith();
            var passwordPage = OpenAddPage(page, AppResources.add_new);
            var entry = ViewModelOf(passwordPage).PasswordEntry;
            // The site list's own add tile opens a page with no title or URL filled in.
            Assert.Null(entry.Title);
            Assert.Null(entry.Url);

            entry.Title = "Forum";
            entry.Url = "https://forum.example.com/";
            entry.Password = "Forum-pass-1";
            ViewModelOf(passwordPage).SaveCommand.Execute(null);

            WaitForTiles(Phone.WaitForPage<PasswordsPage>(), "Forum");
            Assert.Equal("Forum", Assert.Single(await StoredPasswords()).Title);
        }

        [Fact]
        public async Task SaveWithoutAPasswordShowsTheErrorAndStoresNothing()
        {
            var page = await SignUpWith();
            var passwordPage = OpenAddPage(page, "Shop");

            // No password was set, so saving must fail.
            ViewModelOf(passwordPage).SaveCommand.Execute(null);

            fixture.Dialogs.WaitForToast(AppResources.error_username_url_password_must_be_completed);
            // The page stays open instead of returning to the list.
            Assert.Same(passwordPage, Phone.TopPage);
            Assert.Empty(await StoredPasswords());
        }

        [Fact]
        public async Task TileOpensTheMenuOfItsEntry()
        {
            var mail = Entry("Mail box", "https://mail.example.com/");
            var page = await SignUpWith(mail);

            // The full menu, in order, for an entry the user owns.
            Assert.Equal(new[] { "Launch", "Edit", "Share", "Copy Password", "Copy Username", "Copy URL" }, OpenMenu(page, mail));
            Assert.Contains("Label: Mail box", Phone.VisibleTexts(page));
        }

        [Fact]
        public async Task EntrySharedWithTheUserOffersViewInsteadOfEditAndShare()
        {
            var shared = Entry("Shared mail", "https://mail.example.com/");
            // A sharing journal entry that marks the mail entry as received from another user,
            // with permission to see the password. SignUpWith stores it through UpdateData, before
            // the entry itself.
            var journal = SharingJournalEntry.MakeDefault(0);
            journal.By[shared.Guid] = new SharingJournalEntry.ReceiverState { User = "pp%friend@example.com", AllowSeePwd = 1 };
            var page = await SignUpWith(journal, shared);

            // For a shared entry, View takes the place of Edit, and Share is left out.
            Assert.Equal(new[] { "Launch", "View", "Copy Password", "Copy Username", "Copy URL" }, OpenMenu(page, shared));
        }

        [Fact]
        public async Task EditSavesTheChangedEntry()
        {
            var mail = Entry("Mail box", "https://mail.example.com/");
            var page = await SignUpWith(mail);
            OpenMenu(page, mail);
            var passwordPage = Choose<PasswordPage>(page, "Edit");
            // The same page as for adding, labelled for editing.
            Assert.Contains("Label: " + AppResources.edit_password, Phone.VisibleTexts(passwordPage));

            var entry = ViewModelOf(passwordPage).PasswordEntry;
            entry.Title = "Work mail";
            entry.Password = "Changed-pass-2";
            ViewModelOf(passwordPage).SaveCommand.Execute(null);

            WaitForTiles(Phone.WaitForPage<PasswordsPage>(), "Work mail");
            Assert.DoesNotContain("Mail box", TileTitles(page.PasswordsTileViewControl));
            var stored = Assert.Single(await StoredPasswords());
            // The Guid is unchanged, which shows that the entry was updated in place rather than
            // stored again as a new one.
            Assert.Equal((mail.Guid, "Work mail", "Changed-pass-2"), (stored.Guid, stored.Title, stored.Password));
        }

        [Fact]
        public async Task DeleteAsksAndRemovesTheEntry()
        {
            var mail = Entry("Mail box", "https://mail.example.com/");
            var page = await SignUpWith(mail, Entry("Shop", "https://shop.example.com/"));
            OpenMenu(page, mail);
            var passwordPage = Choose<PasswordPage>(page, "Edit");

            ViewModelOf(passwordPage).DeleteCommand.Execute(null);

            Phone.WaitForPage<PasswordsPage>();
            // The confirmation shows the title in double quotes after the resource text.
            Assert.Equal(AppResources.confirm_to_delete_password + " \"Mail box\"", PhoneDialogs.LastAlert.Message);
            AppFixture.WaitUntil(() => !TileTitles(page.PasswordsTileViewControl).Contains("Mail box"), "the Mail box tile to go");
            WaitForTiles(page, "Shop");
            // The side menu's counter drops from two to one.
            Assert.Equal(1, fixture.Service<MainPage>().MenuItems.First(i => i.Title == "Passwords").CounterValue);
            Assert.Equal("Shop", Assert.Single(await StoredPasswords()).Title);
        }

        [Fact]
        public async Task CopyItemsPutTheValuesOnTheClipboard()
        {
            var mail = Entry("Mail box", "https://mail.example.com/");
            var page = await SignUpWith(mail);

            // Each row holds a menu item, the value it must copy and the toast it must show.
            foreach (var (item, value, toast) in new[]
            {
                ("Copy Password", mail.Password, AppResources.password_copied_to_clipboard),
                ("Copy Username", mail.Username, AppResources.username_copied_to_clipboard),
                ("Copy URL", mail.Url, "URL copied to clipboard"),
            })
            {
                // The menu is opened again for each item.
                OpenMenu(page, mail);
                // Earlier toasts are cleared so that the wait below can only match this item's
                // toast.
                fixture.Dialogs.Clear();
                Choose(page, item);
                fixture.Dialogs.WaitForToast(toast);
                Assert.Equal(value, Phone.Platform.Clipboard);
            }
        }

        [Fact]
        public async Task LaunchCountsTheUseAndOpensTheSiteInTheBrowser()
        {
            // The URL has a path, so the check shows that the full URL is opened and not just the
            // site.
            var mail = Entry("Mail box", "https://mail.example.com/inbox");
            var page = await SignUpWith(mail);
            OpenMenu(page, mail);

            var browser = Choose<BrowserPage>(page, "Launch");

            var webView = AppFixture.Descendants(browser).OfType<WebView>().First();
            // History gives the web view's pages and the index of the current one.
            // ElementAtOrDefault returns null while that index is out of range, so the wait simply
            // goes on until the current page is the entry's URL.
            AppFixture.WaitUntil(() => PhoneWebView.History(webView, out var current).ElementAtOrDefault(current) == mail.Url, "the browser to open " + mail.Url);
            // Cnt counts the launches, so one launch leaves it at 1.
            Assert.Equal(1, Assert.Single(await StoredPasswords()).Cnt);
        }

        [Fact]
        public async Task GeneratorMakesAPasswordOfTheChosenSetsAndCopiesIt()
        {
            await SignUpWith();
            var generator = OpenGenerator();
            // Digits only, 12 long, so every character of the result is predictable.
            Choose(generator, letters: false, digits: true, symbols: false, capitals: false, length: 12);

            generator.GeneratePasswordCommand.Execute(null);
            Assert.Matches("^[0-9]{12}$", generator.Password);

            generator.Capitals = true;
            generator.GeneratePasswordCommand.Execute(null);
            // The lookahead requires at least one capital, so adding capitals must put them to use
            // and not just allow them.
            Assert.Matches("^(?=.*[A-Z])[0-9A-Z]{12}$", generator.Password);

            generator.CopyPasswordToClipboardCommand.Execute(null);
            fixture.Dialogs.WaitForToast(AppResources.password_copied_to_clipboard);
            Assert.Equal(generator.Password, Phone.Platform.Clipboard);
        }

        [Fact]
        public async Task GeneratorWithNoSetChosenShowsTheError()
        {
            await SignUpWith();
            var generator = OpenGenerator();
            Choose(generator, letters: false, digits: false, symbols: false, capitals: false, length: 12);
            // The password shown before generating, which a refused generation must leave
            // unchanged.
            var shown = generator.Password;

            generator.GeneratePasswordCommand.Execute(null);

            fixture.Dialogs.WaitForToast(AppResources.error_must_choose_least_one_range);
            Assert.Equal(shown, generator.Password);
        }

        [Fact]
        public async Task GeneratorChoicesAreSavedAndComeBack()
        {
            await SignUpWith();
            // The account's key in the fixture's server state.
            var user = fixture.Service<SettingsService>().User.ToString();
            var generator = OpenGenerator();
            Choose(generator, letters: false, digits: true, symbols: true, capitals: false, length: 16);

            // Leaving for the passwords page and waiting out its load keeps that load from landing
            // in the middle of the later steps.
            await AfterLoad(() => { fixture.ChooseInMenu("Passwords"); return Task.CompletedTask; });
            // Waits until the server state for this user holds the generator settings under their
            // default Guid. The state is read under its lock because the server side writes to it
            // from other threads.
            AppFixture.WaitUntil(() => { lock (fixture.State) return fixture.State.ItemsOf(user).ContainsKey(PasswordGeneratorSettingsEntry.DefaultGuid.ToString()); }, "the choices on the server");
            // Opening the generator again reloads the choices, which must match the saved ones.
            generator = OpenGenerator();

            Assert.Equal((false, true, true, false, 16), Choices(generator));
        }

        /// <summary>
        /// Each call makes a new Guid; the username is fixed and the password comes from the title,
        /// so "Shop" gets "Shop-pass".
        /// </summary>
        private static PasswordEntry Entry(string title, string url) =>
            new PasswordEntry { Guid = Guid.NewGuid(), Title = title, Url = url, Username = "someone", Password = title + "-pass" };

        /// <summary>
        /// A new account holding the entries, on the passwords page with their tiles shown.
        /// </summary>
        private async Task<PasswordsPage> SignUpWith(params BaseEntry[] entries)
        {
            // Sign-up ends on the passwords page.
            await fixture.SignUp();
            var page = Phone.WaitForPage<PasswordsPage>();
            // The first load is waited out, so it cannot race the entries stored next.
            WaitForTiles(page);
            foreach (var entry in entries)
            {
                // Password entries go through CreatePassword; any other entry, such as a sharing
                // journal, is stored as a one-item list through UpdateData.
                if (entry is PasswordEntry passwordEntry)
                    await Data.CreatePassword(passwordEntry);
                else
                    await Data.UpdateData(new List<BaseEntry> { entry });
            }
            if (entries.Length > 0)
            {
                // Pulled to refresh, as a user does to see entries saved elsewhere.
                page.PasswordsTileViewControl.RefreshCommand.Execute(null);
                // Only password entries have tiles, so only their titles are waited for.
                WaitForTiles(page, entries.OfType<PasswordEntry>().Select(e => e.Title).ToArray());
            }
            // Toasts and alerts from sign-up are cleared, so later checks see only the test's own.
            fixture.Dialogs.Clear();
            return page;
        }

        /// <summary>
        /// Does what brings the passwords page on top, then waits for the list that it loads when
        /// it appears (after closing its menu, for 300 ms), so that no later load replaces the tiles.
        /// </summary>
        private async Task<PasswordsPage> AfterLoad(Func<Task> show)
        {
            // Becomes true once IsBusy changes to true, and |= keeps it true after the load ends.
            bool loading = false;
            PropertyChangedEventHandler onBusy = (sender, e) => loading |= e.PropertyName == nameof(Passwords.IsBusy) && Passwords.IsBusy;
            // The handler is attached before show runs so that a load that starts and finishes
            // quickly is still seen.
            Passwords.PropertyChanged += onBusy;
            try
            {
                await show();
                var page = Phone.WaitForPage<PasswordsPage>();
                AppFixture.WaitUntil(() => loading, "the passwords page to load its list");
                WaitForTiles(page);
                return page;
            }
            finally
            {
                // Detached in finally so that a failed wait leaves no handler on the view model
                // for later tests.
                Passwords.PropertyChanged -= onBusy;
            }
        }

        /// <summary>
        /// The add tile, then the tile of the popular site with this title (or the site list's
        /// own add tile): the password page that opens.
        /// </summary>
        private static PasswordPage OpenAddPage(PasswordsPage page, string siteTitle)
        {
            Tap(page.PasswordsTileViewControl, AppResources.add_new);
            var sites = Phone.WaitForPage<PopularSitesPage>();
            // The popular sites have loaded once Mail's tile shows.
            AppFixture.WaitUntil(() => TileTitles(sites.PopularSiteTileViewControl).Contains("Mail"), "the popular sites");
            Tap(sites.PopularSiteTileViewControl, siteTitle);
            return Phone.WaitForPage<PasswordPage>();
        }

        /// <summary>
        /// Taps the entry's tile: the titles of the menu that slides in.
        /// </summary>
        private List<string> OpenMenu(PasswordsPage page, PasswordEntry entry)
        {
            Tap(page.PasswordsTileViewControl, entry.Title);
            // The menu counts as ready only when its first item belongs to this entry and the
            // panel shows the Launch row. Checking the Guid means a menu left over from another
            // entry does not pass.
            AppFixture.WaitUntil(() => Passwords.SlidingPanelMenuItems.FirstOrDefault()?.PasswordEntry.Guid == entry.Guid
                && Phone.VisibleTexts(page).Contains("Row: Label: Launch"), "the menu of " + entry.Title);
            return Passwords.SlidingPanelMenuItems.Select(i => i.Title).ToList();
        }

        /// <summary>
        /// Setting the list's selected item is how a row is chosen here; First throws if the menu
        /// has no item with this title.
        /// </summary>
        private void Choose(PasswordsPage page, string item) =>
            page.FindByName<ListView>("SlidingPanelListView").SelectedItem = Passwords.SlidingPanelMenuItems.First(i => i.Title == item);

        private T Choose<T>(PasswordsPage page, string item) where T : Page
        {
            Choose(page, item);
            return Phone.WaitForPage<T>();
        }

        /// <summary>
        /// The generator page opened from the menu, once it shows the account's choices. It loads
        /// them on a worker thread; a choice counts as shown when its change has reached this
        /// handler, which comes after the page's bindings.
        /// </summary>
        private GenerateStrongPasswordViewModel OpenGenerator()
        {
            // The page is resolved from the fixture before it is shown, and its binding context is
            // the view model that the tests drive.
            var generator = (GenerateStrongPasswordViewModel)fixture.Service<GenerateStrongPasswordPage>().BindingContext;
            // Guards shown and loaded, which the handler writes from the worker thread that loads
            // the choices.
            var sync = new object();
            var shown = Choices(generator);
            PasswordGeneratorSettingsEntry loaded = null;
            PropertyChangedEventHandler onChanged = (sender, e) =>
            {
                lock (sync)
                {
                    shown = Choices(generator);
                    // Only the event for the settings entry marks the choices as loaded; the other
                    // events just refresh the snapshot.
                    if (e.PropertyName == nameof(generator.PasswordGeneratorSettingsEntry))
                        loaded = generator.PasswordGeneratorSettingsEntry;
                }
            };
            generator.PropertyChanged += onChanged;
            fixture.ChooseInMenu("Generate password");
            Phone.WaitForPage<GenerateStrongPasswordPage>();
            // Ready once the settings are loaded and the last snapshot equals their values. For
            // example, loaded digits with length 16 shows as (false, true, false, false, 16) only
            // after each property has been set.
            AppFixture.WaitUntil(() => { lock (sync) return loaded != null && shown == (loaded.Letters, loaded.Digits, loaded.Symbols, loaded.Capitals, loaded.Length); }, "the generator's choices");
            // Detached so that the test's own changes do not go on updating the snapshot.
            generator.PropertyChanged -= onChanged;
            return generator;
        }

        /// <summary>
        /// The order (letters, digits, symbols, capitals, length) must match the tuples the tests
        /// compare against.
        /// </summary>
        private static (bool, bool, bool, bool, int) Choices(GenerateStrongPasswordViewModel generator) =>
            (generator.Letters, generator.Digits, generator.Symbols, generator.Capitals, generator.Length);

        private static void Choose(GenerateStrongPasswordViewModel generator, bool letters, bool digits, bool symbols, bool capitals, int length)
        {
            generator.Letters = letters;
            generator.Digits = digits;
            generator.Symbols = symbols;
            generator.Capitals = capitals;
            generator.Length = length;
        }

        private async Task<List<PasswordEntry>> StoredPasswords()
        {
            // GetData is called first, so the entries read are the ones just stored and not an
            // older copy.
            await Data.GetData();
            return await Data.GetPasswordEntries();
        }

        private static PasswordViewModel ViewModelOf(Page page) => (PasswordViewModel)page.BindingContext;

        /// <summary>
        /// The tiles are ready when no load is running, the add tile shows and every given title
        /// shows; with no titles given, only the first two conditions apply.
        /// </summary>
        private void WaitForTiles(PasswordsPage page, params string[] titles) =>
            AppFixture.WaitUntil(() => !Passwords.IsBusy && TileTitles(page.PasswordsTileViewControl).Contains(AppResources.add_new)
                && titles.All(TileTitles(page.PasswordsTileViewControl).Contains), "the tiles " + string.Join(", ", titles));

        /// <summary>
        /// The titles of the tiles shown, row by row; the blank tiles that fill the last row are left out.
        /// </summary>
        private static List<string> TileTitles(TileView_old tileView) =>
            Tiles(tileView).Select(TileTitle).Where(t => !string.IsNullOrEmpty(t)).ToList();

        /// <summary>
        /// The cast reaches the cells the tile view has created; each one's descendants are
        /// searched for the tile containers.
        /// </summary>
        private static List<ListRowItemContainer> Tiles(TileView_old tileView) =>
            ((ITemplatedItemsView<Cell>)tileView).TemplatedItems.OfType<ViewCell>()
                .SelectMany(cell => AppFixture.Descendants(cell.View)).OfType<ListRowItemContainer>().ToList();

        /// <summary>
        /// The first label inside a tile carries its title.
        /// </summary>
        private static string TileTitle(ListRowItemContainer tile) => AppFixture.Descendants(tile).OfType<Label>().First().Text;

        private static void Tap(TileView_old tileView, string title)
        {
            // First throws if no tile has this title.
            var tile = Tiles(tileView).First(t => TileTitle(t) == title);
            // Fires the tile's tap gesture as a tap on the screen would.
            tile.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(tile);
        }
    }
}
