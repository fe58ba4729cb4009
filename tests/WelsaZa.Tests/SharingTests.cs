/*
 * End-to-end tests of password sharing. They drive the app's pages and view models through the
 * shared AppFixture and check its in-memory server state under a lock on fixture.State. Each test
 * signs up accounts with one master password, creates passwords for the account signed up last,
 * and shares them through the password's sliding menu. It then checks the recipient rows, the
 * stored item and the recipient's accept or reject flow, switching accounts with SignIn. The
 * helpers poll the UI with AppFixture.WaitUntil, and most call Settle or CloseModals first so that
 * a list load still running does not race the next step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelsaZa.Controls;
using WelsaZa.Localization;
using WelsaZa.Models;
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
    [Collection("App")]
    public class SharingTests
    {
        /// <summary>
        /// Every sign-up and sign-in uses this one password, so SignIn can switch to any account a
        /// test created.
        /// </summary>
        private const string MasterPassword = "Secret-pass-1";

        private readonly AppFixture fixture;

        public SharingTests(AppFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Resolved from the fixture on each access rather than kept, so a test always reads the
        /// instance the fixture currently holds.
        /// </summary>
        private PasswordsViewModel Passwords => fixture.Service<PasswordsViewModel>();
        private SettingsService Settings => fixture.Service<SettingsService>();

        [Fact]
        public async Task ShareSendsThePasswordEncryptedForTheRecipient()
        {
            var recipient = await fixture.SignUp(MasterPassword);
            // The recipient's private key is read once its data has loaded and before the sender
            // signs up, because a second sign-up replaces what Settings holds.
            Settle();
            await fixture.Service<DataService>().GetData();
            var recipientPrivateKey = Settings.RSAPrivateKey;
            var sender = await fixture.SignUp(MasterPassword);
            var entry = await CreatePassword("Mail");

            var share = OpenShare(entry);
            share.Email = recipient;
            share.ShareCommand.Execute(null);

            // Pending with a Cancel button is the row a fresh share shows on the recipients page.
            WaitForText(Phone.WaitForPage<SharedWithPage>(), $"Row: Label: {recipient} | Label: Pending | Button: Cancel");
            WelsaZa.Server.Item item;
            // The server state is read under its lock because the app's calls change it from other
            // threads.
            lock (fixture.State)
                item = fixture.State.ItemsOf("pp%" + recipient)[entry.Guid.ToString()];
            Assert.Equal("pp%" + sender, item.Iv);
            var crypto = fixture.Service<CryptoService>();
            // The 256 characters after the first 24 of the data are RSA-decrypted with the
            // recipient's private key, giving the key for the rest, which starts at 24 + 256 =
            // 280.
            var aesKey = crypto.DecryptRSA(item.Data.Substring(24, 256), recipientPrivateKey);
            var json = crypto.DecryptIt(item.Data.Substring(280), aesKey, crypto.GenerateIv(new User("pp%" + sender)));
            // Only the recipient's key opens the JSON, and it must carry the plain password that
            // was shared.
            Assert.Contains(entry.Password, json);
        }

        [Fact]
        public async Task ShareShowsTheToastForAnInvalidEmail()
        {
            await fixture.SignUp(MasterPassword);
            var share = OpenShare(await CreatePassword("Shop"));
            // Old dialogs are cleared so a toast left from an earlier step cannot satisfy the wait
            // below.
            fixture.Dialogs.Clear();

            share.Email = "not-an-email";
            share.ShareCommand.Execute(null);

            fixture.Dialogs.WaitForToast(AppResources.invalid_email);
            // A rejected address leaves the share page on top.
            Assert.IsType<SharePasswordPage>(Phone.TopPage);
        }

        [Fact]
        public async Task ShareToAnEmailWithNoAccountSaysItIsNotRegistered()
        {
            await fixture.SignUp(MasterPassword);
            var share = OpenShare(await CreatePassword("Bank"));
            // The expected alert is the resource text with its {{App-Title}} placeholder filled
            // the same way the app fills it.
            var expected = AppResources.UserNotRegistered.Replace("{{App-Title}}", PlatformConstants.Title);

            // A fresh Guid in "N" form makes an address that no account has signed up with.
            share.Email = $"nobody{Guid.NewGuid():N}@example.com";
            share.ShareCommand.Execute(null);

            AppFixture.WaitUntil(() => PhoneDialogs.LastAlert?.Message == expected, "the not-registered alert");
            Assert.IsType<SharePasswordPage>(Phone.TopPage);
        }

        [Fact]
        public async Task SharedWithListsTheRecipientsAndAddsAnother()
        {
            var first = await fixture.SignUp(MasterPassword);
            var second = await fixture.SignUp(MasterPassword);
            // The third account, kept in no variable, is the one signed in; it creates and shares
            // the password.
            await fixture.SignUp(MasterPassword);
            var entry = await CreatePassword("Forum");
            await ShareWith(entry, first);

            var sharedWith = await OpenSharedWith(entry, $"Row: Label: {first} | Label: Pending | Button: Cancel");
            ((SharedWithViewModel)sharedWith.BindingContext).AddNewRecipientCommand.Execute(null);
            var share = (SharePasswordViewModel)Phone.WaitForPage<SharePasswordPage>().BindingContext;
            share.Email = second;
            share.ShareCommand.Execute(null);

            var texts = WaitForText(Phone.WaitForPage<SharedWithPage>(), $"Row: Label: {second} | Label: Pending | Button: Cancel");
            // The first recipient's row must still be there after the second share.
            Assert.Contains($"Row: Label: {first} | Label: Pending | Button: Cancel", texts);
        }

        [Fact]
        public async Task CancelledShareNoLongerReachesTheRecipient()
        {
            var recipient = await fixture.SignUp(MasterPassword);
            var sender = await fixture.SignUp(MasterPassword);
            var kept = await CreatePassword("Music");
            var cancelled = await CreatePassword("Video");
            await ShareWith(kept, recipient);
            var sharedWith = await ShareWith(cancelled, recipient);
            var recipients = ((SharedWithViewModel)sharedWith.BindingContext).Items;
            // Records the changes made to the recipients collection, so the test can check where
            // the cancel's change ran.
            var recipientsChanged = AppFixture.ChangesOnMainThread(recipients);

            // The cancelled password has a single recipient, so this cancels its only share.
            recipients.Single().CancelCommand.Execute(null);

            // With no recipient left, the list goes on to the share page.
            Assert.Equal(cancelled.Guid, ((SharePasswordViewModel)Phone.WaitForPage<SharePasswordPage>().BindingContext).PasswordId);
            lock (recipientsChanged)
                Assert.Equal(new[] { true }, recipientsChanged);
            lock (fixture.State)
                Assert.Equal((int)ShareState.Unshared, fixture.State.Shares.Single(s => s.Guid == cancelled.Guid.ToString()).State);
            var received = await OpenReceived(recipient, sender, "example.com (music)");
            // Only the kept password reaches the recipient, so the page shows a single row.
            Assert.Single(Phone.VisibleTexts(received), t => t.StartsWith("Row: "));
        }

        [Fact]
        public async Task AcceptedShareJoinsTheRecipientsPasswords()
        {
            var recipient = await fixture.SignUp(MasterPassword);
            var sender = await fixture.SignUp(MasterPassword);
            var entry = await CreatePassword("Travel");
            await ShareWith(entry, recipient);
            var received = await OpenReceived(recipient, sender, "example.com (travel)");
            // Covered and back on top, the page fills its list again, on the main thread.
            var itemsChanged = AppFixture.ChangesOnMainThread(((UserSharedPasswordsViewModel)received.BindingContext).Items);
            Phone.OnMainThread(() => { received.SendDisappearing(); received.SendAppearing(); });
            // Two changes are expected, emptying and filling, and none of them may come off the
            // main thread.
            AppFixture.WaitUntil(() => { lock (itemsChanged) return itemsChanged.Count == 2; }, "the list filled again");
            lock (itemsChanged)
                Assert.DoesNotContain(false, itemsChanged);

            ((UserSharedPasswordsViewModel)received.BindingContext).AcceptCommand.Execute(null);

            // The recipient is still signed in, so this waits for the accepted password in the
            // recipient's own list.
            WaitForList(entry.Guid);
            lock (fixture.State)
                Assert.Null(fixture.State.ItemsOf("pp%" + recipient)[entry.Guid.ToString()].SharedBy);
            // The exact menu is asserted, so an accepted shared password offers no Share entry.
            Assert.Equal(new[] { "Launch", "View", "Copy Password", "Copy Username", "Copy URL" }, TapPassword(entry.Guid));
            ChooseInMenu("View");
            var view = Phone.WaitForPage<PasswordPage>();
            // The format is filled with an empty second argument and matched with StartsWith, so
            // only the text up to that argument is checked.
            var warning = string.Format(AppResources.PasswordWasShared, sender, "");
            AppFixture.WaitUntil(() => Phone.VisibleTexts(view).Any(t => t.StartsWith("Label: " + warning)), "the warning that it was shared");
            Assert.Equal(entry.Password, ((PasswordViewModel)view.BindingContext).PasswordEntry.Password);
            await SignIn(sender);
            // Back as the sender, the recipient's row reads Accepted, with no Cancel button.
            await OpenSharedWith(entry, $"Row: Label: {recipient} | Label: Accepted");
        }

        [Fact]
        public async Task RejectedShareIsDropped()
        {
            var recipient = await fixture.SignUp(MasterPassword);
            var sender = await fixture.SignUp(MasterPassword);
            var entry = await CreatePassword("Games");
            await ShareWith(entry, recipient);
            var received = await OpenReceived(recipient, sender, "example.com (games)");

            ((UserSharedPasswordsViewModel)received.BindingContext).RejectCommand.Execute(null);

            // Rejecting goes back to the passwords page.
            Phone.WaitForPage<PasswordsPage>();
            lock (fixture.State)
                Assert.Null(fixture.State.ItemsOf("pp%" + recipient)[entry.Guid.ToString()].SharedBy);
            await SignIn(sender);
            // The sender sees the recipient's row as Rejected.
            await OpenSharedWith(entry, $"Row: Label: {recipient} | Label: Rejected");
        }

        // Signs in through the login page, as a user switching accounts does; the passwords page
        // then loads the list when it comes back on top.
        private async Task SignIn(string email)
        {
            await fixture.CloseModals();
            // Waits for the list load that started after the modals closed, so it does not run
            // during the sign-in.
            Settle();
            var login = new LoginPage();
            // Pushed modally without animation, over the current main page.
            await Application.Current.MainPage.Navigation.PushModalAsync(login, false);
            Phone.WaitForPage<LoginPage>();
            login.Email = email;
            login.Password = MasterPassword;
            login.LoginCommand.Execute(null);
            // Done only when Settings holds this login and reports a registered user, not just
            // when the command returns.
            AppFixture.WaitUntil(() => Settings.Login == email && Settings.IsRegisteredUser, "the sign-in of " + email);
        }

        // Waits for the passwords page to show its list again, with the password in it: the page
        // empties the list when covered, and loads it again a moment after it comes back on top.
        private void WaitForList(Guid guid)
        {
            Phone.WaitForPage<PasswordsPage>();
            // A list changed on the main thread while it is read here throws
            // InvalidOperationException; the poll counts that as not ready yet and tries again.
            AppFixture.WaitUntil(() =>
            {
                try
                {
                    var tiles = Passwords.PasswordListRows.SelectMany(r => r.RowItems).ToList();
                    // The tile alone is not enough: a load still busy may clear the list again.
                    return !Passwords.IsBusy && tiles.Any(t => t.Guid == guid);
                }
                catch (InvalidOperationException)
                {
                    return false;
                }
            }, "the password list");
        }

        // Saves a password for the account signed in, and shows the list with it, as a pull does.
        private async Task<PasswordEntry> CreatePassword(string title)
        {
            var entry = new PasswordEntry
            {
                Guid = Guid.NewGuid(), Title = title, Username = title.ToLowerInvariant(),
                Password = "pw-" + Guid.NewGuid().ToString("N").Substring(0, 8), Url = $"https://{title.ToLowerInvariant()}.example.com/",
            };
            // Waits out the page's own delayed load, so it cannot run between saving and
            // reloading.
            Settle();
            await fixture.Service<DataService>().CreatePassword(entry);
            // Reloads the list directly, as a pull would, then waits until the new tile is in it.
            await Passwords.ExecuteLoadItemsCommand();
            WaitForList(entry.Guid);
            return entry;
        }

        // The passwords page loads its list a moment after it comes back on top, once its sliding
        // panel has closed; this waits until that load is over.
        private void Settle()
        {
            Phone.WaitForPage<PasswordsPage>();
            // The sleep gives the delayed load time to start; without it IsBusy could read false
            // before the load begins.
            Thread.Sleep(400);
            AppFixture.WaitUntil(() => !Passwords.IsBusy, "the list to load");
        }

        // Taps the password on the list and returns the titles of the sliding menu it opens.
        private string[] TapPassword(Guid guid)
        {
            var page = Phone.WaitForPage<PasswordsPage>();
            var menu = Passwords.SlidingPanelMenuItems;
            // The entry the menu held before the tap, so a menu left from an earlier tap is not
            // mistaken for the new one.
            var before = menu.Count > 0 ? menu[0].PasswordEntry : null;
            var tile = ((ITemplatedItemsView<Cell>)page.PasswordsTileViewControl).TemplatedItems.OfType<ViewCell>()
                .SelectMany(c => AppFixture.Descendants(c.View)).OfType<ListRowItemContainer>().First(t => t.Guid == guid);
            ((TapGestureRecognizer)tile.GestureRecognizers.Single()).SendTapped(tile);
            string[] titles = null;
            AppFixture.WaitUntil(() =>
            {
                try
                {
                    var items = menu.ToList();
                    titles = items.Select(i => i.Title).ToArray();
                    // The menu is complete once its last title is "Copy URL", it points to a
                    // different entry than before, and every item points to the tapped password.
                    return titles.LastOrDefault() == "Copy URL" && items[0].PasswordEntry != before
                        && items.All(i => i.PasswordEntry == items[0].PasswordEntry && i.PasswordEntry.Guid == guid);
                }
                catch (InvalidOperationException)
                {
                    return false;
                }
            }, "the menu of the password");
            return titles;
        }

        private void ChooseInMenu(string title)
        {
            var page = Phone.WaitForPage<PasswordsPage>();
            // Selecting the item in the sliding panel's list view acts as the user's choice of
            // that menu entry.
            page.FindByName<ListView>("SlidingPanelListView").SelectedItem = Passwords.SlidingPanelMenuItems.First(i => i.Title == title);
        }

        // Shares the password through its menu and returns the list of recipients it moves on to.
        private async Task<Page> ShareWith(PasswordEntry entry, string recipient)
        {
            await fixture.CloseModals();
            WaitForList(entry.Guid);
            var share = OpenShare(entry);
            share.Email = recipient;
            share.ShareCommand.Execute(null);
            var sharedWith = Phone.WaitForPage<SharedWithPage>();
            // The share is done only when the recipient's row shows as Pending.
            WaitForText(sharedWith, $"Row: Label: {recipient} | Label: Pending | Button: Cancel");
            return sharedWith;
        }

        // Share in the menu of a password that is already shared opens the list of recipients.
        private async Task<Page> OpenSharedWith(PasswordEntry entry, string row)
        {
            await fixture.CloseModals();
            WaitForList(entry.Guid);
            TapPassword(entry.Guid);
            ChooseInMenu("Share");
            var sharedWith = Phone.WaitForPage<SharedWithPage>();
            WaitForText(sharedWith, row);
            return sharedWith;
        }

        // The recipient signs in; its list load brings up the passwords received, one row per
        // sender, and the row opens that sender's passwords, each checked.
        private async Task<Page> OpenReceived(string recipient, string sender, string password)
        {
            await SignIn(recipient);
            var senders = Phone.WaitForPage<SharedPasswordsReceivedPage>();
            // The senders page lists one row per sender, here with a count of 1.
            WaitForText(senders, "Row: " + string.Format(AppResources.UserSharedPass, sender, 1));
            // Pulled to refresh, the list of senders is emptied and filled on the main thread.
            var sendersList = (SharedPasswordsReceivedViewModel)senders.BindingContext;
            AppFixture.WaitUntil(() => !sendersList.IsBusy, "the senders to load");
            var sendersChanged = AppFixture.ChangesOnMainThread(sendersList.Items);
            // Pulls the senders list to refresh.
            sendersList.LoadItemsCommand.Execute(null);
            AppFixture.WaitUntil(() => !sendersList.IsBusy && sendersList.Items.Count == 1, "the senders to load again");
            lock (sendersChanged)
                Assert.Equal(new[] { true, true }, sendersChanged);
            sendersList.Items.Single().Show.Execute(null);
            var passwords = Phone.WaitForPage<UserSharedPasswordsPage>();
            // The received password's row starts out checked.
            WaitForText(passwords, "Row: CheckBox: checked | Label: " + password);
            // The password list behind reloads as the page opens; a person reads before answering.
            Thread.Sleep(300);
            AppFixture.WaitUntil(() => !Passwords.IsBusy, "the list behind to load");
            return passwords;
        }

        // Waits until the page shows the text, and returns all it shows.
        private static IReadOnlyList<string> WaitForText(Page page, string text)
        {
            IReadOnlyList<string> texts = null;
            AppFixture.WaitUntil(() =>
            {
                try
                {
                    // Keeps the last texts read, so the caller gets all the page shows when the
                    // text appears.
                    texts = Phone.VisibleTexts(page);
                    return texts.Contains(text);
                }
                catch (InvalidOperationException)
                {
                    return false;
                }
            }, $"\"{text}\" on {page.GetType().Name}");
            return texts;
        }

        private SharePasswordViewModel OpenShare(PasswordEntry entry)
        {
            // Checks the menu offers Share before choosing it.
            Assert.Contains("Share", TapPassword(entry.Guid));
            ChooseInMenu("Share");
            return (SharePasswordViewModel)Phone.WaitForPage<SharePasswordPage>().BindingContext;
        }
    }
}
