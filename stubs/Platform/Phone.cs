// Stand-in for the phone itself: Setup does what Xamarin.Forms.Forms.Init and the head project do
// before the app starts, and the screen does what the renderers do for the page on top: it marks
// the page and its views as rendered, lays the page out on a 360 x 640 screen and sends it
// Appearing, and Disappearing to the page it covers. It also reads a page's visible texts.
// It has one main thread, as a phone has: whatever touches the views (the screen, the frame
// clock, BeginInvokeOnMainThread, a user's touch through OnMainThread) runs one at a time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace WelsaZa.Platform.Stubs
{
    public static class Phone
    {
        static readonly object sync = new object();
        static readonly ConditionalWeakTable<Page, object> realizedPages = new ConditionalWeakTable<Page, object>();
        static Timer screenTimer;
        static Page shown;

        /// <summary>
        /// How often the screen looks for a new page on top.
        /// </summary>
        public static readonly TimeSpan RefreshInterval = TimeSpan.FromMilliseconds(20);

        public static bool IsSetUp { get; private set; }

        public static PhonePlatformServices Services { get; private set; }

        public static PhonePlatform Platform { get; private set; }

        public static PhoneNotificationManager Notifications { get; private set; }

        /// <summary>
        /// The page on top, brought on the screen first if it has just changed.
        /// </summary>
        public static Page TopPage => Refresh();

        /// <summary>
        /// Whether this thread is running as the phone's main thread now.
        /// </summary>
        public static bool IsMainThread => Monitor.IsEntered(sync);

        /// <summary>
        /// Runs the action as the phone's main thread: once no other thread does, and with the
        /// awaits of the code it starts continuing there too, as on the UI thread of a phone.
        /// </summary>
        public static void OnMainThread(Action action)
        {
            var context = SynchronizationContext.Current;
            OnMainThread(context as MainThreadContext ?? new MainThreadContext(context), action);
        }

        public static T OnMainThread<T>(Func<T> function)
        {
            T result = default;
            OnMainThread(() => { result = function(); });
            return result;
        }

        /// <summary>
        /// Whether no async work started on the main thread (an event handler or a command, say)
        /// is still going on.
        /// </summary>
        public static bool IsIdle => Volatile.Read(ref MainThreadContext.Running) == 0;

        /// <summary>
        /// Waits for the interval. On the main thread the main thread's other work runs meanwhile,
        /// so what is waited for can come.
        /// </summary>
        public static void Sleep(TimeSpan interval)
        {
            if (IsMainThread)
            {
                Monitor.Wait(sync, interval);
            }
            else
            {
                Thread.Sleep(interval);
            }
        }

        static void OnMainThread(MainThreadContext context, Action action)
        {
            lock (sync)
            {
                var previous = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(context);
                try
                {
                    action();
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(previous);
                }
            }
        }

        /// <summary>
        /// Sets up the platform once: platform services and the screen's size, the system resources
        /// that Application needs, IPlatform and INotificationManager in DependencyService and the
        /// answers to alerts.
        /// The secure storage file is the given one, else setting WELSAZA_STORAGE_FILE, else the
        /// default of the SecureStorage stand-in; the device id and the app's files are kept
        /// beside it.
        /// </summary>
        public static void Setup(string storageFile = null)
        {
            lock (sync)
            {
                if (IsSetUp)
                {
                    return;
                }
                IsSetUp = true;

                if (!string.IsNullOrEmpty(storageFile))
                {
                    SecureStorage.FilePath = storageFile;
                }
                string dataFolder = Path.GetDirectoryName(Path.GetFullPath(SecureStorage.FilePath));

                Device.PlatformServices = Services = new PhonePlatformServices(Path.Combine(dataFolder, "files"));
                Device.Info = new PhoneDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, PhoneSystemResourcesProvider>();

                Platform = new PhonePlatform(SecureStorage.FilePath + ".device-id");
                DependencyService.RegisterSingleton<IPlatform>(Platform);
                Notifications = new PhoneNotificationManager();
                DependencyService.RegisterSingleton<INotificationManager>(Notifications);

                PhoneDialogs.Subscribe();
            }
        }

        /// <summary>
        /// Starts the app as the head project does: creates it and sends it Start. The screen is
        /// turned on then, and from now on shows whichever page is on top.
        /// </summary>
        public static App CreateApp()
        {
            Setup();
            var app = new App();
            app.SendStart();
            TurnScreenOn();
            Refresh();
            return app;
        }

        /// <summary>
        /// Looks for a new page on top every RefreshInterval, as the renderers follow navigation.
        /// </summary>
        public static void TurnScreenOn()
        {
            lock (sync)
            {
                if (screenTimer != null)
                {
                    return;
                }
                screenTimer = new Timer(_ => RefreshOnTimer());
                screenTimer.Change(RefreshInterval, Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>
        /// The page a person would see: the last modal page, else the main page, each followed
        /// down through navigation pages, the detail of flyout pages and the current tab.
        /// </summary>
        public static Page FindTopPage()
        {
            var mainPage = Application.Current?.MainPage;
            if (mainPage == null)
            {
                return null;
            }
            var modalStack = mainPage.Navigation.ModalStack;
            var page = modalStack.Count > 0 ? modalStack[modalStack.Count - 1] : mainPage;
            while (true)
            {
                Page inner = page is NavigationPage navigationPage ? navigationPage.CurrentPage
                    : page is FlyoutPage flyoutPage ? flyoutPage.Detail
                    : page is MultiPage<Page> multiPage ? multiPage.CurrentPage
                    : null;
                if (inner == null)
                {
                    return page;
                }
                page = inner;
            }
        }

        /// <summary>
        /// Brings the page on top on the screen if it changed: the page it covers gets
        /// Disappearing, the new one is rendered, laid out and gets Appearing. Returns the page
        /// on top.
        /// </summary>
        public static Page Refresh()
        {
            return OnMainThread(() =>
            {
                var top = FindTopPage();
                if (ReferenceEquals(top, shown))
                {
                    return top;
                }
                var covered = shown;
                shown = top;
                covered?.SendDisappearing();
                if (top != null)
                {
                    Console.WriteLine($"[screen] {top.GetType().Name}");
                    var webViews = new List<WebView>();
                    Realize(top, webViews);
                    // The pages holding it (navigation and flyout pages) have renderers too, so
                    // their alerts, such as Application.Current.MainPage.DisplayAlert, are shown.
                    for (var holder = top.Parent as VisualElement; holder != null; holder = holder.Parent as VisualElement)
                    {
                        holder.IsPlatformEnabled = true;
                    }
                    top.Layout(new Rectangle(0, 0, PhoneDeviceInfo.ScreenWidth, PhoneDeviceInfo.ScreenHeight));
                    top.SendAppearing();
                    // A web view starts loading when it is shown, and its first page arrives
                    // after the page has appeared.
                    foreach (var webView in webViews)
                    {
                        PhoneWebView.Attach(webView);
                    }
                }
                return top;
            });
        }

        /// <summary>
        /// Waits until a page of type T is on top and returns it; throws TimeoutException naming
        /// the page on top when it does not come within the timeout (10 seconds by default).
        /// </summary>
        public static T WaitForPage<T>(TimeSpan? timeout = null) where T : Page
        {
            return (T)WaitForPage(typeof(T), timeout ?? TimeSpan.FromSeconds(10));
        }

        public static Page WaitForPage(Type pageType, TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            while (true)
            {
                var top = Refresh();
                if (top != null && pageType.IsInstanceOfType(top))
                {
                    return top;
                }
                if (DateTime.UtcNow >= deadline)
                {
                    throw new TimeoutException($"{pageType.Name} did not come on top within {timeout.TotalSeconds} s; on top: {top?.GetType().Name ?? "nothing"}");
                }
                Sleep(RefreshInterval);
            }
        }

        /// <summary>
        /// The texts a person sees on the page, one per view, each after the kind of view showing
        /// it: labels, buttons, entries (their text, dots for a password, else the placeholder),
        /// pickers, switches, list rows and toolbar items. Hidden views are left out.
        /// </summary>
        public static IReadOnlyList<string> VisibleTexts(Page page)
        {
            var texts = new List<string>();
            if (!string.IsNullOrEmpty(page.Title))
            {
                texts.Add($"Title: {page.Title}");
            }
            foreach (var item in page.ToolbarItems)
            {
                texts.Add($"Toolbar: {item.Text}");
            }
            lock (sync)
            {
                AddTexts(page, texts);
            }
            return texts;
        }

        /// <summary>
        /// The page's type and its visible texts, one per line, for printing.
        /// </summary>
        public static string Describe(Page page)
        {
            if (page == null)
            {
                return "(no page)";
            }
            return page.GetType().Name + string.Concat(VisibleTexts(page).Select(text => Environment.NewLine + "  " + text));
        }

        static void RefreshOnTimer()
        {
            try
            {
                Refresh();
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine($"[screen] {exception}");
            }
            screenTimer.Change(RefreshInterval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Does what creating the renderers does: each view of the page is marked as rendered and
        /// its web views are collected for their stand-in; views added later are treated the same,
        /// their web views attached at once.
        /// </summary>
        static void Realize(Page page, List<WebView> webViews)
        {
            Render(page, webViews);
            if (realizedPages.TryGetValue(page, out _))
            {
                return;
            }
            realizedPages.Add(page, null);
            page.DescendantAdded += (sender, e) => Render(e.Element, null);
        }

        static void Render(Element element, List<WebView> webViews)
        {
            if (element is VisualElement visualElement)
            {
                visualElement.IsPlatformEnabled = true;
            }
            if (element is WebView webView)
            {
                if (webViews == null)
                {
                    PhoneWebView.Attach(webView);
                }
                else
                {
                    webViews.Add(webView);
                }
            }
            foreach (var child in element.LogicalChildren.ToArray())
            {
                Render(child, webViews);
            }
        }

        static void AddTexts(Element element, List<string> texts) => AddTexts(element, texts, Point.Zero, false);

        /// <summary>
        /// Leaves out what a person cannot see: hidden or (all but) transparent views, and laid out
        /// views moved off the screen, unless a scroll view can bring them in. The origin is where
        /// the element's parent is on the screen.
        /// </summary>
        static void AddTexts(Element element, List<string> texts, Point origin, bool scrollable)
        {
            if (element is VisualElement visualElement)
            {
                if (!visualElement.IsVisible || visualElement.Opacity < 0.01)
                {
                    return;
                }
                if (visualElement.Width >= 0 && visualElement.Height >= 0)
                {
                    origin = new Point(origin.X + visualElement.X + visualElement.TranslationX, origin.Y + visualElement.Y + visualElement.TranslationY);
                    bool offScreen = origin.X >= PhoneDeviceInfo.ScreenWidth || origin.Y >= PhoneDeviceInfo.ScreenHeight
                        || origin.X + visualElement.Width <= 0 || origin.Y + visualElement.Height <= 0;
                    if (offScreen && !scrollable)
                    {
                        return;
                    }
                }
            }
            switch (element)
            {
                case Label label:
                    AddText(texts, "Label", label.FormattedText?.ToString() ?? label.Text);
                    return;
                case Button button:
                    AddText(texts, "Button", button.Text);
                    return;
                case Entry entry:
                    AddText(texts, "Entry", string.IsNullOrEmpty(entry.Text) ? Placeholder(entry.Placeholder) : entry.IsPassword ? new string('•', entry.Text.Length) : entry.Text);
                    return;
                case Editor editor:
                    AddText(texts, "Editor", string.IsNullOrEmpty(editor.Text) ? Placeholder(editor.Placeholder) : editor.Text);
                    return;
                case SearchBar searchBar:
                    AddText(texts, "Search", string.IsNullOrEmpty(searchBar.Text) ? Placeholder(searchBar.Placeholder) : searchBar.Text);
                    return;
                case Picker picker:
                    AddText(texts, "Picker", picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : Placeholder(picker.Title));
                    return;
                case Switch toggle:
                    texts.Add($"Switch: {(toggle.IsToggled ? "on" : "off")}");
                    return;
                case CheckBox checkBox:
                    texts.Add($"CheckBox: {(checkBox.IsChecked ? "checked" : "unchecked")}");
                    return;
                case ListView listView:
                    AddListTexts(listView, texts);
                    return;
                case ItemsView itemsView:
                    AddItemsTexts(itemsView, texts);
                    return;
            }
            foreach (var child in element.LogicalChildren.ToArray())
            {
                AddTexts(child, texts, origin, scrollable || element is ScrollView);
            }
        }

        /// <summary>
        /// A list shows a cell per row, made from its template as the renderer makes them.
        /// </summary>
        static void AddListTexts(ListView listView, List<string> texts)
        {
            if (listView.HeaderElement != null)
            {
                AddTexts(listView.HeaderElement, texts);
            }
            var rows = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
            if (listView.IsGroupingEnabled)
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    var group = rows.GetGroup(i);
                    AddCellTexts(group.HeaderContent, texts);
                    foreach (var cell in group)
                    {
                        AddCellTexts(cell, texts);
                    }
                }
            }
            else
            {
                foreach (var cell in rows)
                {
                    AddCellTexts(cell, texts);
                }
            }
            if (listView.FooterElement != null)
            {
                AddTexts(listView.FooterElement, texts);
            }
        }

        static void AddCellTexts(Cell cell, List<string> texts)
        {
            switch (cell)
            {
                case ViewCell viewCell when viewCell.View != null:
                    var rowTexts = new List<string>();
                    AddTexts(viewCell.View, rowTexts);
                    if (rowTexts.Count > 0)
                    {
                        texts.Add("Row: " + string.Join(" | ", rowTexts));
                    }
                    break;
                case TextCell textCell:
                    AddText(texts, "Row", string.Join(" | ", new[] { textCell.Text, textCell.Detail }.Where(t => !string.IsNullOrEmpty(t))));
                    break;
                case SwitchCell switchCell:
                    AddText(texts, "Row", $"{switchCell.Text} | {(switchCell.On ? "on" : "off")}");
                    break;
                case EntryCell entryCell:
                    AddText(texts, "Row", $"{entryCell.Label} | {(string.IsNullOrEmpty(entryCell.Text) ? Placeholder(entryCell.Placeholder) : entryCell.Text)}");
                    break;
            }
        }

        /// <summary>
        /// A collection view shows each item through its template, or its empty view when it has
        /// no items.
        /// </summary>
        static void AddItemsTexts(ItemsView itemsView, List<string> texts)
        {
            var items = itemsView.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (items.Count == 0)
            {
                if (itemsView.EmptyView is View emptyView)
                {
                    AddTexts(emptyView, texts);
                }
                else if (itemsView.EmptyView != null)
                {
                    AddText(texts, "Label", itemsView.EmptyView.ToString());
                }
                return;
            }
            foreach (var item in items)
            {
                var template = itemsView.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, itemsView) : itemsView.ItemTemplate;
                if (template == null)
                {
                    AddText(texts, "Row", item?.ToString());
                    continue;
                }
                if (template.CreateContent() is View view)
                {
                    view.BindingContext = item;
                    var rowTexts = new List<string>();
                    AddTexts(view, rowTexts);
                    if (rowTexts.Count > 0)
                    {
                        texts.Add("Row: " + string.Join(" | ", rowTexts));
                    }
                }
            }
        }

        /// <summary>
        /// The main thread's SynchronizationContext: what was awaited there goes on there. The work
        /// is handed on through the context it came from (a test's, which keeps track of it and
        /// reports what it throws), else through the thread pool.
        /// </summary>
        sealed class MainThreadContext : SynchronizationContext
        {
            public static int Running;

            readonly SynchronizationContext outer;

            public MainThreadContext(SynchronizationContext outer)
            {
                this.outer = outer;
            }

            public override void Post(SendOrPostCallback callback, object state)
            {
                SendOrPostCallback run = s => OnMainThread(this, () => callback(s));
                if (outer != null)
                {
                    outer.Post(run, state);
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(_ => run(state));
                }
            }

            public override void Send(SendOrPostCallback callback, object state) => OnMainThread(this, () => callback(state));

            public override void OperationStarted()
            {
                Interlocked.Increment(ref Running);
                outer?.OperationStarted();
            }

            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref Running);
                outer?.OperationCompleted();
            }

            public override SynchronizationContext CreateCopy() => this;
        }

        static string Placeholder(string placeholder) => string.IsNullOrEmpty(placeholder) ? null : $"({placeholder})";

        static void AddText(List<string> texts, string kind, string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                texts.Add($"{kind}: {text}");
            }
        }
    }
}
