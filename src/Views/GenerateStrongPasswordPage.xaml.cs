/*
 * Loads the password generator settings into the view model each time the page appears and writes
 * them back each time it disappears. Both calls run on a thread-pool task that the lifecycle
 * overrides await.
 */
using WelsaZa.ViewModels;
using System;
using System.Runtime.InteropServices.ComTypes;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelsaZa.Views
{
    public partial class GenerateStrongPasswordPage : ContentPage
    {
        public GenerateStrongPasswordPage()
        {
            BindingContext = ViewModel = new GenerateStrongPasswordViewModel();

            InitializeComponent();
        }

        /// <summary>
        /// The settings are reloaded on every appearance, not only the first.
        /// </summary>
        protected async override void OnAppearing()
        {
            await Task.Run(async () =>
            {
                await ViewModel.LoadPasswordGeneratorSettings().ConfigureAwait(true);
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Writing back on disappearance saves whatever was changed while the page was visible.
        /// </summary>
        protected async override void OnDisappearing()
        {
            await Task.Run(async () =>
            {
                await ViewModel.UpdatePasswordGeneratorSettings().ConfigureAwait(true);
            }).ConfigureAwait(true);
        }

        private GenerateStrongPasswordViewModel ViewModel { get; set; }
    }
}
