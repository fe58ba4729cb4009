// Stand-in for the platform's web view renderer: it loads no content, but when a WebView's source
// is set it raises Navigating and then Navigated as a browser would, keeps the history for
// CanGoBack / GoBack, and gives WebViewer its script hooks, recording each script it is asked to run.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using WelsaZa.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace WelsaZa.Platform.Stubs
{
    public static class PhoneWebView
    {
        static readonly ConditionalWeakTable<WebView, Browser> browsers = new ConditionalWeakTable<WebView, Browser>();
        static readonly List<string> scripts = new List<string>();

        /// <summary>
        /// What a script evaluates to. There is no page content here to run it on, so by default
        /// every script yields null; a test sets the result it needs.
        /// </summary>
        public static Func<string, string> ScriptResult { get; set; } = script => null;

        /// <summary>
        /// The scripts that web views were asked to run, oldest first.
        /// </summary>
        public static IReadOnlyList<string> Scripts
        {
            get
            {
                lock (scripts)
                {
                    return scripts.ToArray();
                }
            }
        }

        public static string LastScript
        {
            get
            {
                lock (scripts)
                {
                    return scripts.Count == 0 ? null : scripts[scripts.Count - 1];
                }
            }
        }

        /// <summary>
        /// How many times a web view was asked to stop loading.
        /// </summary>
        public static int StopLoadingCount { get; private set; }

        /// <summary>
        /// The addresses a web view has visited, oldest first, and where in them it is now.
        /// </summary>
        public static IReadOnlyList<string> History(WebView webView, out int current)
        {
            var browser = browsers.GetValue(webView, view => new Browser(view));
            current = browser.Current;
            return browser.Urls.ToArray();
        }

        /// <summary>
        /// Does what the renderer does when the web view is first shown: hooks its requests and
        /// loads the source it already has. A web view is attached once.
        /// </summary>
        public static void Attach(WebView webView)
        {
            if (browsers.TryGetValue(webView, out var existing) && existing.Attached)
            {
                return;
            }
            var browser = browsers.GetValue(webView, view => new Browser(view));
            browser.Attach();
        }

        static Task<string> Evaluate(string script)
        {
            lock (scripts)
            {
                scripts.Add(script);
            }
            Console.WriteLine($"[web view] run script of {script?.Length ?? 0} characters");
            return Task.FromResult(ScriptResult(script));
        }

        class Browser
        {
            readonly WebView webView;
            bool settingSource;

            public bool Attached { get; private set; }
            public List<string> Urls { get; } = new List<string>();
            public int Current { get; private set; } = -1;

            IWebViewController Controller => webView;

            public Browser(WebView webView)
            {
                this.webView = webView;
            }

            public void Attach()
            {
                Attached = true;
                webView.PropertyChanged += OnPropertyChanged;
                Controller.GoBackRequested += (sender, e) => Move(-1, WebNavigationEvent.Back);
                Controller.GoForwardRequested += (sender, e) => Move(1, WebNavigationEvent.Forward);
                Controller.ReloadRequested += (sender, e) => Move(0, WebNavigationEvent.Refresh);
                Controller.EvalRequested += (sender, e) => Evaluate(e.Script);
                Controller.EvaluateJavaScriptRequested += script => Evaluate(script);
                if (webView is WebViewer webViewer)
                {
                    webViewer.CustomEvaluateJavascript = Evaluate;
                    webViewer.StopLoading = () =>
                    {
                        StopLoadingCount++;
                        Console.WriteLine("[web view] stop loading");
                    };
                }
                Load();
            }

            void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == WebView.SourceProperty.PropertyName && !settingSource)
                {
                    Load();
                }
            }

            /// <summary>
            /// Opens the address of the current source as a new page, unless a Navigating handler
            /// cancels it.
            /// </summary>
            void Load()
            {
                var source = webView.Source;
                string url = source is UrlWebViewSource urlSource ? urlSource.Url
                    : source is HtmlWebViewSource htmlSource ? htmlSource.BaseUrl ?? "about:blank"
                    : null;
                if (string.IsNullOrEmpty(url))
                {
                    return;
                }
                var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
                Console.WriteLine($"[web view] open {url}");
                Controller.SendNavigating(navigating);
                if (navigating.Cancel)
                {
                    Console.WriteLine($"[web view] cancelled {url}");
                    return;
                }
                Urls.RemoveRange(Current + 1, Urls.Count - Current - 1);
                Urls.Add(url);
                Current = Urls.Count - 1;
                UpdateCanGo();
                Controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Success));
            }

            /// <summary>
            /// Goes back, forward or reloads within the history, and shows the address it lands on
            /// as the web view's source.
            /// </summary>
            void Move(int step, WebNavigationEvent navigationEvent)
            {
                int target = Current + step;
                if (target < 0 || target >= Urls.Count)
                {
                    return;
                }
                var url = Urls[target];
                var source = new UrlWebViewSource { Url = url };
                var navigating = new WebNavigatingEventArgs(navigationEvent, source, url);
                Controller.SendNavigating(navigating);
                if (navigating.Cancel)
                {
                    return;
                }
                Current = target;
                settingSource = true;
                try
                {
                    webView.SetValueFromRenderer(WebView.SourceProperty, source);
                }
                finally
                {
                    settingSource = false;
                }
                UpdateCanGo();
                Console.WriteLine($"[web view] {navigationEvent.ToString().ToLowerInvariant()} to {url}");
                Controller.SendNavigated(new WebNavigatedEventArgs(navigationEvent, source, url, WebNavigationResult.Success));
            }

            void UpdateCanGo()
            {
                Controller.CanGoBack = Current > 0;
                Controller.CanGoForward = Current < Urls.Count - 1;
            }
        }
    }
}
