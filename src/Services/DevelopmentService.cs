/*
 * Developer helpers that log in with given credentials, open main or dev pages, and fill the
 * account with generated passwords, credit cards and personal IDs. Main sections are opened by
 * sending a SelectMenuListItem message and then popping to the root page, while dev pages are
 * pushed onto the current stack. Each seeding method shows a loading dialog and saves entries one
 * at a time through DataService with a one-second pause. When done it hides the dialog, shows a
 * toast and pops to root; any exception hides the dialog and shows its message as an error toast.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Threading.Tasks;
using WelsaZa.Models.JsonObjects;
using WelsaZa.ViewModels;
using WelsaZa.Views;
using WelsaZa.Dev.Views;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace WelsaZa.Services
{
    /// <summary>
    /// Instance members use the services resolved from Splat's Locator at construction; the
    /// navigation helpers are static and touch only Application.Current.
    /// </summary>
    public class DevelopmentService
    {
		/// <summary>
		/// Each step awaits the previous one, so if DevLogin or GetData throws, the master page is
		/// not notified and the stored email and settings stay unchanged.
		/// </summary>
		public async Task LoginAndGetData(string userEmail, string userPassword)
		{
			await this.AccountService.DevLogin(userEmail, userPassword).ConfigureAwait(true);
			await this.DataService.GetData().ConfigureAwait(true);
			MessagingCenter.Send(Xamarin.Forms.Application.Current, "UpdateMasterPageLogin", userEmail);
			this.StorageService.UserEmail = userEmail;
			this.SettingsService.PasswordSortMode = "Alphabetically";
			this.SettingsService.IsRegisteredUser = true;
		}


		public static async Task GoToPasswordPage()
		{
			// The menu item is announced before popping to root, which also removes any dev pages
			// pushed on top; Wallet and Browser follow the same pattern.
			MessagingCenter.Send(Xamarin.Forms.Application.Current, "SelectMenuListItem", new MenuListItem { Title = "Passwords", TargetType = typeof(PasswordsPage) });
			await Xamarin.Forms.Application.Current.MainPage.Navigation.PopToRootAsync(true).ConfigureAwait(true);
		}


		public static async Task GoToWalletPage()
		{
			MessagingCenter.Send(Xamarin.Forms.Application.Current, "SelectMenuListItem", new MenuListItem { Title = "Wallet", TargetType = typeof(WalletPage) });
			await Xamarin.Forms.Application.Current.MainPage.Navigation.PopToRootAsync(true).ConfigureAwait(true);
		}


		public static async Task GoToBrowserPage()
		{
			MessagingCenter.Send(Xamarin.Forms.Application.Current, "SelectMenuListItem", new MenuListItem { Title = "Browser", TargetType = typeof(BrowserPage) });
			await Xamarin.Forms.Application.Current.MainPage.Navigation.PopToRootAsync(true).ConfigureAwait(true);
		}


		public static async Task GoToSlidingPanelDevPage()
		{
			// Each call pushes a new page instance, so repeated calls stack several copies.
			await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new SlidingPanelDevPage()).ConfigureAwait(true);
		}


		public static async Task GoToDesignDevPage()
		{
			await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new DesignDevPage()).ConfigureAwait(true);
		}


		public static async Task GoToTileViewDevPage()
		{
			await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new TileViewDevPage()).ConfigureAwait(true);
		}


		public static async Task GoToIconViewDevPage()
		{
			await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new IconViewDevPage()).ConfigureAwait(true);
		}


		public async Task CreatePasswords(int passwordsCount = 10)
		{
			// A zero or negative count returns before the loading dialog is shown, so there is
			// nothing to hide.
			if (passwordsCount <= 0) return;
			
			try
			{
				this.DialogsService.ShowLoadingDialog($"Creating {passwordsCount} password...");

				// Starts with four fixed sites and appends every link from GetPopularSites; if
				// that call throws, the catch block reports it and no password is created.
				var urls = new List<string>
				{
					"https://www.youtube.com/",
					"https://www.yandex.ru/",
					"https://pikabu.ru/",
					"http://www.yaplakal.com/"
				};

				var popularSitesReceived = await Locator.Current.GetService<ApiService>().GetPopularSites(new PopularSitesSent { Version = 0 }).ConfigureAwait(true);
				foreach (var popularSite in popularSitesReceived.Data)
				{
					urls.Add(popularSite.Link);
				}


				var random = new Random();
				for (var i = 0; i < passwordsCount; i++)
				{
					// Title, Password and Note are each a prefix plus a fresh GUID in N format (32
					// hex digits, no hyphens), so every generated entry differs.
					var passwordEntry = new PasswordEntry
					{
						Guid = Guid.NewGuid(),
						Username = this.SettingsService.Login,
						Title = $"T={Guid.NewGuid():N}",
						Password = $"P={Guid.NewGuid():N}",
						Note = $"N={Guid.NewGuid():N}",
					};

					// Next(0, Count) excludes the upper bound: with 4 fixed URLs and 6 popular
					// sites, the index falls in 0..9.
					passwordEntry.Url = urls[random.Next(0, urls.Count)];

					await this.DataService.CreatePassword(passwordEntry).ConfigureAwait(true);

					// The pause means the default 10 entries take at least 10 seconds; an
					// exception mid-loop leaves the earlier entries saved.
					await Task.Delay(TimeSpan.FromSeconds(1)).ConfigureAwait(true);
				}

				this.DialogsService.HideLoadingDialog();
				this.DialogsService.ShowSuccessToast("");

				await Xamarin.Forms.Application.Current.MainPage.Navigation.PopToRootAsync().ConfigureAwait(true);
			}
			catch (Exception e)
			{
				// Hiding the dialog here too keeps a failure from leaving it on screen.
				this.DialogsService.HideLoadingDialog();
				this.DialogsService.ShowErrorToast(e.Message);
			}
		}


		public async Task CreateCreditCards(int creditCardsCount = 10)
		{
			if (creditCardsCount <= 0) return;

			try
			{
				this.DialogsService.ShowLoadingDialog($"Creating {creditCardsCount} credit cards...");

				var random = new Random();
				for (var i = 0; i < creditCardsCount; i++)
				{
					var cardExpireYear = 2020;
					var cardExpireMonth = 12;

					// Next(0, 7) yields 0 to 6; values matching AmericanExpress, Visa, MasterCard
					// or Discover get their own number, and any other value takes the default
					// branch.
					var creditCardType = (CreditCardType)random.Next(0,7);
					var creditCardNumber = String.Empty;
					switch (creditCardType)
					{
						case CreditCardType.AmericanExpress:
						{
							creditCardNumber = "312345678912345";
                            break;
                        }
						case CreditCardType.Visa:
						{
							creditCardNumber = "4123456789123456";
                            break;
						}
						case CreditCardType.MasterCard:
						{
							creditCardNumber = "5123456789123456";
                            break;
						}
						case CreditCardType.Discover:
						{
							creditCardNumber = "6123456789123456";
                            break;
						}
                        default:
						{
							creditCardNumber = "7123456789123456";
                            break;
						}
					}

					// The builder sets title, holder, number with its type, code and expiry, and
					// Card() returns the entry; its Guid is assigned afterwards on the built
					// object.
					CreditCardEntry creditCardEntry = null;
					{
						creditCardEntry = new CreditCardEntry.Builder()
							.SetTitle($"{Guid.NewGuid():N}")
							.SetHolderName("Test Test")
							.SetNumber(creditCardNumber, creditCardType)
							.SetSecureCode("123")
							.SetExpire(cardExpireMonth, cardExpireYear)
							.Card();

						creditCardEntry.Guid = Guid.NewGuid();
					}


					// Saved through UpdateCreditCard rather than a create call, with the same
					// one-second pause per card.
					await DataService.UpdateCreditCard(creditCardEntry);
					await Task.Delay(TimeSpan.FromSeconds(1));
				}

				this.DialogsService.HideLoadingDialog();
				this.DialogsService.ShowSuccessToast("");

				await Xamarin.Forms.Application.Current.MainPage.Navigation.PopToRootAsync();
			}
			catch (Exception e)
			{
				this.DialogsService.HideLoadingDialog();
				this.DialogsService.ShowErrorToast(e.Message);
			}
		}


		public async Task CreatePersonalIDs(int personalIDsCount = 10)
		{
			if (personalIDsCount <= 0) return;

			try
			{
				var random = new Random();
				this.DialogsService.ShowLoadingDialog($"Creating {personalIDsCount} personal ids...");

				var personalIDsType = new List<string> { "tdl", "tss", "tp", "tm" };

				for (var i = 0; i < personalIDsCount; i++)
				{
					// Names are GUIDs in N format; each number field comes from Next(100, 1000), a
					// value from 100 to 999, so it always has three digits.
					var personalIDsEntry = new PersonalIDsEntry
					{
						Guid = Guid.NewGuid(),
						PersonalType = personalIDsType[random.Next(0, personalIDsType.Count)],
						PersonalFirstName = $"{Guid.NewGuid():N}",
						PersonalLastName = $"{Guid.NewGuid():N}",
						DriverLicenseNumber = $"{random.Next(100, 1000)}",
						SocialSecurityNumber = $"{random.Next(100, 1000)}",
						PassportNumber = $"{random.Next(100, 1000)}",
						MembershipNumber = $"{random.Next(100, 1000)}",
					};

					await this.DataService.UpdatePersonalIDs(personalIDsEntry).ConfigureAwait(true);

					await Task.Delay(TimeSpan.FromSeconds(1)).ConfigureAwait(true);
				}

				this.DialogsService.HideLoadingDialog();
				this.DialogsService.ShowSuccessToast("");

				await Xamarin.Forms.Application.Current.MainPage.Navigation.PopToRootAsync();
			}
			catch (Exception e)
			{
				this.DialogsService.HideLoadingDialog();
				this.DialogsService.ShowErrorToast(e.Message);
			}
		}



		/// <summary>
		/// These initializers run when a DevelopmentService is constructed, so the services must
		/// already be registered with the Locator at that point.
		/// </summary>
		private AccountService AccountService { get; } = Locator.Current.GetService<AccountService>();
		private PasswordsViewModel PasswordsViewModel { get; } = Locator.Current.GetService<PasswordsViewModel>();
		private WalletViewModel WalletViewModel { get; } = Locator.Current.GetService<WalletViewModel>();
		private SettingsService SettingsService { get; } = Locator.Current.GetService<SettingsService>();
		private DataService DataService { get; } = Locator.Current.GetService<DataService>();
		private CryptoService CryptoService { get; } = Locator.Current.GetService<CryptoService>();
		private SharingService SharingService { get; } = Locator.Current.GetService<SharingService>();
		private DialogsService DialogsService { get; } = Locator.Current.GetService<DialogsService>();
		private StorageService StorageService { get; } = Locator.Current.GetService<StorageService>();
	}
}
