/*
 * Shows a list of received password entries, each with a checkbox that starts checked, and sends
 * the user's choice to the sharing service. Items is built from PasswordEntries by
 * UpdateUserSharedPasswordsItems, so that has to run before accept or reject, or an empty map is
 * sent. Accept marks checked entries Accepted and the rest Rejected, and Reject inverts the
 * meaning of the checkbox. Both show a loading dialog, then pop to the root page when the service
 * returns an empty collection, or otherwise pop one page. On error they hide the dialog, report
 * the exception and toast its message.
 */
namespace WelsaZa.ViewModels {
	public class UserSharedPasswordsViewModel : BaseViewModel {
		public class ItemViewModel {
			public ItemViewModel(WelsaZa.Models.JsonObjects.PasswordEntry passwordEntry) {
				// For example, SecondLevelDomain "site" and Username "user" give the label "site
				// (user)".
				Message = string.Format("{0} ({1})", passwordEntry.SecondLevelDomain, passwordEntry.Username);
				Id = passwordEntry.Guid;
			}
			public string Message { get; }

			/// <summary>
			/// Starts true, so every entry counts as selected until the user unticks it.
			/// </summary>
			public bool IsChecked { get; set; } = true;

			/// <summary>
			/// The entry's Guid is the key of the share-state map, so two entries with the same
			/// Guid would make ToDictionary throw.
			/// </summary>
			internal System.Guid Id { get; }
		}
		/// <summary>
		/// Both services are resolved from Splat's locator when the view model is created, so they
		/// must be registered before that.
		/// </summary>
		private WelsaZa.Services.DialogsService DialogsService { get; } = Splat.DependencyResolverMixins.GetService<WelsaZa.Services.DialogsService>(Splat.Locator.Current);
		private WelsaZa.Services.SharingService SharingService { get; } = Splat.DependencyResolverMixins.GetService<WelsaZa.Services.SharingService>(Splat.Locator.Current);
		public UserSharedPasswordsViewModel(System.Collections.Generic.List<WelsaZa.Models.JsonObjects.PasswordEntry> passwordEntries) {
			PasswordEntries = passwordEntries;
			AcceptCommand = new Xamarin.Forms.Command(async () => await ExecuteAcceptCommand());
			RejectCommand = new Xamarin.Forms.Command(async () => await ExecuteRejectCommand());
		}

		public async System.Threading.Tasks.Task ExecuteAcceptCommand() {
			try {
				DialogsService.ShowLoadingDialog(WelsaZa.Localization.AppResources.please_wait);
				// Checked items become Accepted and unchecked ones Rejected. For example, three
				// items with the second unticked map to Accepted, Rejected, Accepted.
				var shareStates = System.Linq.Enumerable.ToDictionary(
					Items,
					item => item.Id,
					item => item.IsChecked ? WelsaZa.Models.JsonObjects.ShareState.Accepted : WelsaZa.Models.JsonObjects.ShareState.Rejected);
				var remaining = await SharingService.ApplyPasswordsReceivedStatus(shareStates);
				// An empty result leads back to the root page; otherwise only this page is popped.
				// The dialog is hidden before navigating in both branches.
				if (remaining.Count == 0) {
					DialogsService.HideLoadingDialog();
					await Xamarin.Forms.Application.Current.MainPage.Navigation.PopToRootAsync(true);
					return;
				}
				DialogsService.HideLoadingDialog();
				await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync(true);
			} catch (System.Exception exception) {
				// The dialog is hidden here too, so a failed request does not leave it showing.
				DialogsService.HideLoadingDialog();
				WelsaZa.Helpers.ExceptionExtension.ReportToAnalytics(exception);
				DialogsService.ShowErrorToast(exception.Message);
			}
		}

		public System.Collections.ObjectModel.ObservableCollection<UserSharedPasswordsViewModel.ItemViewModel> Items { get; } = new System.Collections.ObjectModel.ObservableCollection<UserSharedPasswordsViewModel.ItemViewModel>();

		public Xamarin.Forms.Command AcceptCommand { get; }

		public async System.Threading.Tasks.Task UpdateUserSharedPasswordsItems() {
			// Items is filled on the main thread, where the view bound to it is.
			await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => {
				// Clearing first lets repeated calls rebuild the list instead of appending
				// duplicates.
				Items.Clear();
				foreach (var passwordEntry in PasswordEntries) {
					Items.Add(new UserSharedPasswordsViewModel.ItemViewModel(passwordEntry));
				}
			}).ConfigureAwait(true);
		}

		public async System.Threading.Tasks.Task ExecuteRejectCommand() {
			try {
				DialogsService.ShowLoadingDialog(WelsaZa.Localization.AppResources.please_wait);
				// Here a checked item means reject: checked becomes Rejected and unchecked becomes
				// Accepted, the reverse of ExecuteAcceptCommand.
				var shareStates = System.Linq.Enumerable.ToDictionary(
					Items,
					item => item.Id,
					item => item.IsChecked ? WelsaZa.Models.JsonObjects.ShareState.Rejected : WelsaZa.Models.JsonObjects.ShareState.Accepted);
				var remaining = await SharingService.ApplyPasswordsReceivedStatus(shareStates);
				if (remaining.Count == 0) {
					DialogsService.HideLoadingDialog();
					await Xamarin.Forms.Application.Current.MainPage.Navigation.PopToRootAsync(true);
					return;
				}
				DialogsService.HideLoadingDialog();
				await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync(true);
			} catch (System.Exception exception) {
				DialogsService.HideLoadingDialog();
				WelsaZa.Helpers.ExceptionExtension.ReportToAnalytics(exception);
				DialogsService.ShowErrorToast(exception.Message);
			}
		}

		public Xamarin.Forms.Command RejectCommand { get; }

		public System.Collections.Generic.List<WelsaZa.Models.JsonObjects.PasswordEntry> PasswordEntries { get; }
	}
}
