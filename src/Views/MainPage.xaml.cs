using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using WelsaZa.Services;
using Splat;
using Xamarin.Forms;

namespace WelsaZa.Views
{
    /// <summary>
    /// The menu and the page chosen from it. The pages tell it through MessagingCenter who is
    /// signed in, which page to show and how many items the counters hold.
    /// </summary>
    public partial class MainPage : FlyoutPage
    {
        private string login;

        public string Login
        {
            get => login;
            set
            {
                if (Equals(login, value)) return;
                login = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<MenuListItem> MenuItems { get; } = new ObservableCollection<MenuListItem>
        {
            new MenuListItem { Title = "Passwords", TargetType = typeof(PasswordsPage), CounterVisible = true },
            new MenuListItem { Title = "Wallet", TargetType = typeof(WalletPage), CounterVisible = true },
            new MenuListItem { Title = "Browser", IconSource = "ic_browser_blue.png", TargetType = typeof(BrowserPage) },
            new MenuListItem { Title = "Generate password", TargetType = typeof(GenerateStrongPasswordPage) },
            new MenuListItem { Title = "Settings", TargetType = typeof(SettingsPage) },
            new MenuListItem { Title = "Logout", TargetType = typeof(LogoutPage) },
            new MenuListItem { Title = "Development", TargetType = typeof(DevelopmentPage) },
        };

        public MainPage()
        {
            InitializeComponent();

            // Nothing is chosen before sign-in, so the empty page stands in for the detail.
            Detail = Locator.Current.GetService<EmptyPage>() ?? new EmptyPage();

            MessagingCenter.Subscribe<Application, string>(this, "UpdateMasterPageLogin", (sender, text) => Login = text);
            MessagingCenter.Subscribe<Application, MenuListItem>(this, "SelectMenuListItem", async (sender, item) => await SelectMenuListItem(item).ConfigureAwait(true));
            MessagingCenter.Subscribe<Application, int>(this, "UpdatePasswordsCounter", (sender, count) => UpdateCounter(typeof(PasswordsPage), count));
            MessagingCenter.Subscribe<Application, int>(this, "UpdateWalletCounter", (sender, count) => UpdateCounter(typeof(WalletPage), count));
        }

        /// <summary>
        /// Closes the modal pages that are open, such as the sign-in pages, and shows the registered
        /// page of the item's type.
        /// </summary>
        private async Task SelectMenuListItem(MenuListItem item)
        {
            var navigation = Application.Current.MainPage.Navigation;
            while (navigation.ModalStack.Count > 0)
            {
                await navigation.PopModalAsync(false).ConfigureAwait(true);
            }

            Detail = (Page)Locator.Current.GetService(item.TargetType);
            IsPresented = false;
        }

        private void UpdateCounter(Type targetType, int count)
        {
            var item = MenuItems.First(p => p.TargetType == targetType);
            item.CounterValue = count;
            // Putting the item back makes the list show the new value.
            MenuItems[MenuItems.IndexOf(item)] = item;
        }

        private async void OnMenuItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is MenuListItem item)
            {
                ((ListView)sender).SelectedItem = null;
                await SelectMenuListItem(item).ConfigureAwait(true);
            }
        }
    }
}
