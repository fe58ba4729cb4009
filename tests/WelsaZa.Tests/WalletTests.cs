/*
 * UI tests of the wallet: cards, bank accounts and personal IDs are created, edited, searched,
 * copied and deleted through their pages. Each test signs up, opens the wallet's tab, taps tiles
 * to open the edit pages and presses buttons until the expected toast shows. Results are checked
 * three ways: tile titles read from the wallet's visible text, the Wallet counter in the main
 * menu, and the items held in the fixture's server state. The helpers find controls by walking the
 * page's views; EntryAfter and Pick find a field by the label just before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
using Xunit;

namespace WelsaZa.Tests
{
    [Collection("App")]
    public class WalletTests
    {
        private readonly AppFixture fixture;

        public WalletTests(AppFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public async Task CardIsCreatedEditedCopiedAndDeleted()
        {
            await fixture.SignUp();
            // Records changes to the wallet's rows, so the end of the test can assert none of them
            // came off the main thread.
            var rowsChanged = AppFixture.ChangesOnMainThread(fixture.Service<WalletViewModel>().WalletListRows);
            var wallet = OpenWallet("Cards", RowItemType.AddNewCreditCard);

            var page = Tap<CreditCardPage>(wallet, RowItemType.AddNewCreditCard);
            var card = (CreditCardViewModel)page.BindingContext;
            FillCard(page, "Travel card", "Ann Lee", "4111111111111111", "123");
            Pick(page, "Expires", 0, "March");
            Pick(page, "Expires", 1, "2031");
            // The card type is chosen from the number typed, Visa for this one.
            Assert.Equal(CreditCardType.Visa, card.SelectedCardType.CreditCardType);
            Press(page, "Save", "Credit card update success");
            WaitForTile(wallet, "Travel card");
            WaitForCounter(1);
            // The saved card's Guid must be present on the server under some account.
            Assert.True(ServerHolds(card.CreditCardEntry.Guid));

            page = Tap<CreditCardPage>(wallet, "Travel card");
            var texts = Phone.VisibleTexts(page);
            Assert.Contains("Button: Delete", texts);
            Assert.Contains("Entry: Ann Lee", texts);
            // On reopening, the pickers show the type, month and year, in that order.
            Assert.Equal(new[] { "Picker: Visa", "Picker: March", "Picker: 2031" }, texts.Where(t => t.StartsWith("Picker: ")));
            Press(page, "Copy", AppResources.copy_to_clipboard);
            // Copy puts the card number on the platform clipboard.
            Assert.Equal("4111111111111111", Phone.Platform.Clipboard);
            EntryAfter(page, "Title").Text = "Home card";
            Press(page, "Save", "Credit card update success");
            WaitForTile(wallet, "Home card");
            Assert.DoesNotContain("Travel card", Tiles(wallet));

            // Waits out a wallet load before searching, so the search text is not undone by it.
            AppFixture.WaitUntil(() => !((WalletViewModel)wallet.BindingContext).IsBusy, "the wallet to load");
            FindView<SearchBar>(wallet, b => true).Text = "home";
            // Searching "home" leaves only the matching card's tile.
            AppFixture.WaitUntil(() => Tiles(wallet).SequenceEqual(new[] { "Home card" }), "the search to show the card alone");

            page = Tap<CreditCardPage>(wallet, "Home card");
            Press(page, "Delete", "Credit card delete success");
            WaitUntilGone(wallet, "Home card");
            // Deleting the only card brings the counter back to 0.
            WaitForCounter(0);
            lock (rowsChanged)
                Assert.DoesNotContain(false, rowsChanged);
        }

        [Fact]
        public async Task CardChecksShowTheirToasts()
        {
            await fixture.SignUp();
            var wallet = OpenWallet("Cards", RowItemType.AddNewCreditCard);
            var page = Tap<CreditCardPage>(wallet, RowItemType.AddNewCreditCard);

            FillCard(page, "", "Ann Lee", "4111111111111111", "123");
            // An empty title gives the all-fields-required toast.
            Press(page, "Save", AppResources.all_fields_required);

            FillCard(page, "Travel card", "Jean-Luc Picard", "4111111111111111", "123");
            // This holder name is rejected with the invalid-cardholder toast.
            Press(page, "Save", AppResources._invalid_cardholder);

            FillCard(page, "Travel card", "Ann Lee", "card", "123");
            // A number the app cannot type falls back to Other, and saving it is refused.
            Assert.Equal(CreditCardType.Other, ((CreditCardViewModel)page.BindingContext).SelectedCardType.CreditCardType);
            Press(page, "Save", AppResources._invalid_card_number);

            Assert.Same(page, Phone.TopPage);
            // None of the failed saves reaches the server, and the page stays on top.
            Assert.False(ServerHolds(((CreditCardViewModel)page.BindingContext).CreditCardEntry.Guid));
        }

        [Fact]
        public async Task BankAccountIsCreatedEditedAndDeleted()
        {
            await fixture.SignUp();
            var wallet = OpenWallet("Bank accounts", RowItemType.AddNewBankAccount);

            var page = Tap<BankAccountPage>(wallet, RowItemType.AddNewBankAccount);
            EntryAfter(page, "Bank name").Text = "First Bank";
            EntryAfter(page, "Account number").Text = "40817810099910004312";
            // Free text in the IBAN field does not block the save.
            EntryAfter(page, "IBAN").Text = "any text";
            Press(page, "Save", "Bank account update success");
            WaitForTile(wallet, "First Bank");
            WaitForCounter(1);

            page = Tap<BankAccountPage>(wallet, "First Bank");
            // The account number comes back as it was saved.
            Assert.Equal("40817810099910004312", EntryAfter(page, "Account number").Text);
            EntryAfter(page, "Bank name").Text = "Second Bank";
            Press(page, "Save", "Bank account update success");
            WaitForTile(wallet, "Second Bank");
            Assert.DoesNotContain("First Bank", Tiles(wallet));

            page = Tap<BankAccountPage>(wallet, "Second Bank");
            Press(page, "Delete", "Bank account delete success");
            WaitUntilGone(wallet, "Second Bank");
            WaitForCounter(0);
        }

        [Fact]
        public async Task PersonalIDIsCreatedEditedAndDeletedAsItsKind()
        {
            await fixture.SignUp();
            var wallet = OpenWallet("IDs", RowItemType.AddNewPersonalIDs);

            var page = Tap<PersonalIDsPage>(wallet, RowItemType.AddNewPersonalIDs);
            // A new ID starts as a driver's license.
            Assert.Contains("Picker: Driver's license", Phone.VisibleTexts(page));
            Pick(page, "Kind", 0, "Passport");
            EntryAfter(page, "First name").Text = "Ann";
            EntryAfter(page, "Last name").Text = "Lee";
            // Choosing Passport shows a passport number field in place of the license one.
            EntryAfter(page, "Passport number").Text = "P1234567";
            Press(page, "Save", "Personal ID update success");
            // The tile is titled from the first and last names.
            WaitForTile(wallet, "Ann Lee");
            WaitForCounter(1);

            page = Tap<PersonalIDsPage>(wallet, "Ann Lee");
            var texts = Phone.VisibleTexts(page);
            Assert.Contains("Picker: Passport", texts);
            Assert.Contains("Entry: P1234567", texts);
            // Reopened as a passport, the page does not show the license field.
            Assert.DoesNotContain("Label: License number", texts);
            EntryAfter(page, "Last name").Text = "Smith";
            Press(page, "Save", "Personal ID update success");
            WaitForTile(wallet, "Ann Smith");

            page = Tap<PersonalIDsPage>(wallet, "Ann Smith");
            Press(page, "Delete", "Personal ID delete success");
            WaitUntilGone(wallet, "Ann Smith");
            WaitForCounter(0);
        }

        // ---- helpers ----

        private WalletPage OpenWallet(string tab, RowItemType addTile)
        {
            fixture.ChooseInMenu("Wallet");
            var wallet = Phone.WaitForPage<WalletPage>();
            var vm = (WalletViewModel)wallet.BindingContext;
            var tabButton = FindView<Button>(wallet, b => b.Text == tab);
            // A press while the page's own load runs is dropped by the load, so it is pressed
            // again, as a user would, until the tab shows.
            AppFixture.WaitUntil(() =>
            {
                // Nothing is tried while the wallet loads or before it has any row items.
                if (vm.IsBusy || vm.RowItemsCount <= 0)
                    return false;
                if (RowItems(wallet).Any(r => r.ItemType == addTile))
                    return true;
                // Once loaded, a tab that is not showing yet is pressed again until its add tile
                // appears.
                tabButton.Command.Execute(null);
                return false;
            }, "the " + tab + " tab");
            return wallet;
        }

        private static List<RowItem> RowItems(WalletPage wallet) =>
            ((WalletViewModel)wallet.BindingContext).WalletListRows.ToList().SelectMany(r => r.RowItems).ToList();

        private static List<string> Tiles(WalletPage wallet) =>
            Phone.VisibleTexts(wallet).Where(t => t.StartsWith("Row: ")).SelectMany(t => t.Substring(5).Split(" | ")).Select(t => t.Replace("Label: ", "")).ToList();

        private static void WaitForTile(WalletPage wallet, string title) =>
            AppFixture.WaitUntil(() => Phone.TopPage == wallet && Tiles(wallet).Contains(title), "the tile " + title);

        private static void WaitUntilGone(WalletPage wallet, string title) =>
            AppFixture.WaitUntil(() => Phone.TopPage == wallet && Tiles(wallet).Contains(AppResources.add_new) && !Tiles(wallet).Contains(title), "the tile " + title + " to go");

        private T Tap<T>(WalletPage wallet, RowItemType type) where T : Page => Tap<T>(wallet, r => r.ItemType == type);

        private T Tap<T>(WalletPage wallet, string title) where T : Page => Tap<T>(wallet, r => r.Title == title);

        /// <summary>
        /// Taps the tile as a finger does, through the tap recognizer of its cell. A load that
        /// ends later elsewhere (the passwords page's) renews the tiles behind the list's back and
        /// the old ones do nothing; then the list is pulled to refresh, as a user would.
        /// </summary>
        private T Tap<T>(WalletPage wallet, Func<RowItem, bool> which) where T : Page
        {
            var rowItems = fixture.Service<RowItemsService>();
            var list = wallet.WalletTileViewControl;
            T page = null;
            AppFixture.WaitUntil(() =>
            {
                if (((WalletViewModel)wallet.BindingContext).IsBusy)
                    return false;
                var item = RowItems(wallet).FirstOrDefault(which);
                // A row item the service no longer returns for its Guid is stale, so its tile
                // would do nothing; the list is refreshed and the poll goes on.
                if (item == null || rowItems.GetRowItemByGuid(item.Guid) != item)
                {
                    list.RefreshCommand.Execute(null);
                    return false;
                }
                var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                var tile = cells.OfType<ViewCell>().SelectMany(c => AppFixture.Descendants(c.View)).OfType<ListRowItemContainer>().FirstOrDefault(c => c.Guid == item.Guid);
                if (tile == null)
                    return false;
                tile.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(tile);
                // The page gets 2 seconds to show after the tap; a timeout sends the poll round
                // again for a fresh tap.
                try { page = Phone.WaitForPage<T>(TimeSpan.FromSeconds(2)); return true; }
                catch (TimeoutException) { return false; }
            }, "the " + typeof(T).Name + " from its tile");
            return page;
        }

        private static void FillCard(Page page, string title, string holder, string number, string code)
        {
            EntryAfter(page, "Title").Text = title;
            EntryAfter(page, "Cardholder name").Text = holder;
            EntryAfter(page, "Card number").Text = number;
            EntryAfter(page, "Security code").Text = code;
        }

        private void Press(Page page, string button, string toast)
        {
            fixture.Dialogs.Clear();
            // Only a visible button with this text is used, and its command runs directly.
            FindView<Button>(page, b => b.Text == button && b.IsVisible).Command.Execute(null);
            // Old dialogs are cleared first so only a toast from this press counts.
            fixture.Dialogs.WaitForToast(toast);
        }

        private void WaitForCounter(int count) =>
            AppFixture.WaitUntil(() => fixture.Service<MainPage>().MenuItems.First(i => i.Title == "Wallet").CounterValue == count, "the wallet counter " + count);

        private bool ServerHolds(Guid guid)
        {
            lock (fixture.State)
                return fixture.State.Items.Values.Any(items => items.ContainsKey(guid.ToString()));
        }

        private static void Pick(Page page, string label, int index, string item)
        {
            // Takes the nth picker after the label; a missing item gives IndexOf -1 and leaves the
            // picker unselected.
            var picker = AppFixture.Descendants(page).SkipWhile(e => !(e is Label l && l.Text == label)).OfType<Picker>().ElementAt(index);
            picker.SelectedIndex = picker.Items.IndexOf(item);
        }

        /// <summary>
        /// The entry that follows the label with the given text, as the user finds it on the form.
        /// </summary>
        private static Entry EntryAfter(Page page, string label) =>
            AppFixture.Descendants(page).SkipWhile(e => !(e is Label l && l.Text == label)).OfType<Entry>().First();

        private static T FindView<T>(Element root, Func<T, bool> match) where T : Element =>
            AppFixture.Descendants(root).OfType<T>().First(match);
    }
}
