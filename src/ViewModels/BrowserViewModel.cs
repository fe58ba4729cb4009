using WelsaZa.Controls;
using WelsaZa.Models;
using WelsaZa.Services;
using WelsaZa.Views;
using Newtonsoft.Json;
using Splat;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace WelsaZa.ViewModels.Abstract
{
    /// <summary>
    /// View model of the browser page. It opens addresses in the page's web view, lists the saved
    /// logins of each loaded site in the bottom sheet, and fills the chosen login into the site.
    /// </summary>
    public class BrowserViewModel : BaseViewModel
    {
        /// <summary>
        /// Fills the username and password inputs of the page. The username input is the nearest
        /// text, email or phone input before the password input of the same form. The input and
        /// change events are raised so that sites that watch their fields see the new values. The
        /// result is "true" when a password input was found and filled, otherwise "false".
        /// </summary>
        private const string FillLoginScript =
            "(function (username, password) {" +
            "  var passwordInput = document.querySelector('input[type=\"password\"]');" +
            "  if (!passwordInput) { return 'false'; }" +
            "  var inputs = Array.prototype.slice.call((passwordInput.form || document).querySelectorAll('input'));" +
            "  var usernameInput = null;" +
            "  for (var i = inputs.indexOf(passwordInput) - 1; i >= 0; i--) {" +
            "    var type = (inputs[i].getAttribute('type') || 'text').toLowerCase();" +
            "    if (type === 'text' || type === 'email' || type === 'tel') { usernameInput = inputs[i]; break; }" +
            "  }" +
            "  function fill(input, value) {" +
            "    input.focus();" +
            "    input.value = value;" +
            "    input.dispatchEvent(new Event('input', { bubbles: true }));" +
            "    input.dispatchEvent(new Event('change', { bubbles: true }));" +
            "  }" +
            "  if (usernameInput) { fill(usernameInput, username); }" +
            "  fill(passwordInput, password);" +
            "  return 'true';" +
            "})";

        private readonly WebViewer webViewer;
        private readonly BrowserPage page;
        private Func<string, Task<string>> evaluateJavascript;
        private int navigations;

        public ObservableCollection<BSPMenuItem> BSPMenuItems { get; } = new ObservableCollection<BSPMenuItem>();

        /// <summary>
        /// Script evaluation of the web view. The page binds the web view's CustomEvaluateJavascript
        /// to it one way to source, so it stays null until the platform renderer provides one.
        /// </summary>
        public Func<string, Task<string>> EvaluateJavascript
        {
            get => evaluateJavascript;
            set
            {
                if (Equals(evaluateJavascript, value)) return;
                evaluateJavascript = value;
                OnPropertyChanged();
            }
        }

        private DataService DataService { get; } = Locator.Current.GetService<DataService>();

        public BrowserViewModel(WebViewer webViewer, BrowserPage page)
        {
            this.webViewer = webViewer;
            this.page = page;
        }

        /// <summary>
        /// Loads the address in the web view; the bottom sheet follows from the navigation events.
        /// </summary>
        public async Task OpenUrl(string url)
        {
            await Device.InvokeOnMainThreadAsync(() => { webViewer.Source = url; }).ConfigureAwait(true);
        }

        /// <summary>
        /// A new page is loading: the bar shows the host that is being opened. The sheet is left
        /// as it is, because OnNavigated opens it again for the new site.
        /// </summary>
        public Task OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            Title = GetHost(e.Url);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Once a site has loaded, the sheet searches the saved passwords whose host is the host
        /// of the loaded page and lists them, or tells that there are none. Failed loads and pages
        /// without a host (such as about:blank) open no sheet.
        /// </summary>
        public async Task OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            var host = GetHost(e.Url);
            if (e.Result != WebNavigationResult.Success || string.IsNullOrEmpty(host))
            {
                return;
            }

            // A page that loads while an earlier one is still being searched (a redirect, say)
            // takes the sheet over: the earlier search is dropped, so no site's entries mix.
            var navigation = Interlocked.Increment(ref navigations);
            await page.ExecuteBSPExpandLoadingStepCommand().ConfigureAwait(true);

            var siteEntries = (await DataService.GetPasswordEntries().ConfigureAwait(true))
                .Where(p => string.Equals(p.Hostname, host, StringComparison.OrdinalIgnoreCase))
                .ToList();
            if (navigation != navigations)
            {
                return;
            }
            foreach (var entry in siteEntries)
            {
                BSPMenuItems.Add(new BSPMenuItem
                {
                    OpenData = entry.Username,
                    SecretData = entry.Password,
                    MenuItemType = BSPMenuItemType.Password
                });
            }

            if (BSPMenuItems.Count == 0)
            {
                await page.ExecuteBSPExpandNothingStepCommand().ConfigureAwait(true);
            }
            else
            {
                await page.ExecuteBSPExpandFillDataStepCommand().ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Fills the chosen login into the loaded site. The values are passed to the script as
        /// JSON string literals, so quotes and backslashes in them stay intact.
        /// </summary>
        public async Task OnBSPMenuItemSelected(BSPMenuItem item)
        {
            if (item.MenuItemType != BSPMenuItemType.Password || EvaluateJavascript == null)
            {
                return;
            }

            var script = FillLoginScript + "(" + JsonConvert.SerializeObject(item.OpenData) + ", " + JsonConvert.SerializeObject(item.SecretData) + ");";
            await EvaluateJavascript(script).ConfigureAwait(true);
        }

        private static string GetHost(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.Host : string.Empty;
        }
    }
}
