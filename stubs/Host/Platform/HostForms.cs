// Stand-in for the phone's Xamarin.Forms platform (Forms.Init and the renderer): platform
// services on the main loop, the animation ticker, system resources, Appearing and
// Disappearing as the page on screen changes, web views that load their source, and the open
// action sheet.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive.Concurrency;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ReactiveUI;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BELBEVIO.Host.Platform
{
    public static class HostForms
    {
        static readonly object gate = new object();

        public static MainLoop Loop { get; private set; }

        public static HostPlatformServices Services { get; private set; }

        /// <summary>
        /// Sets Xamarin.Forms up for this process on first call; a later call only changes the
        /// platform name (Device.RuntimePlatform). Returns the main loop.
        /// </summary>
        public static MainLoop Init(string runtimePlatform = "iOS")
        {
            lock (gate)
            {
                if (Loop == null)
                {
                    Loop = new MainLoop();
                    Services = new HostPlatformServices(Loop);
                    Xamarin.Forms.Device.PlatformServices = Services;
                    Xamarin.Forms.Device.Info = new HostDeviceInfo();
                    Xamarin.Forms.Device.SetIdiom(TargetIdiom.Phone);
                    Ticker.SetDefault(Services.CreateTicker());
                    DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
                    RxApp.MainThreadScheduler = new SynchronizationContextScheduler(Loop);
                    MessagingCenter.Subscribe<Page, ActionSheetArguments>(Loop, Page.ActionSheetSignalName, (page, args) => Screen.ActionSheet = args);
                    Loop.AfterWork += Screen.Sync;
                }
                Services.RuntimePlatform = runtimePlatform;
                return Loop;
            }
        }
    }

    public class HostPlatformServices : IPlatformServices
    {
        readonly MainLoop loop;

        public HostPlatformServices(MainLoop loop)
        {
            this.loop = loop;
        }

        /// <summary>
        /// What Device.RuntimePlatform gives: "iOS" unless Init is told otherwise.
        /// </summary>
        public string RuntimePlatform { get; set; }

        public bool IsInvokeRequired => Thread.CurrentThread != loop.Thread;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => loop.Post(_ => action(), null);

        public Ticker CreateTicker() => new LoopTicker(loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: case NamedSize.Caption: return 12;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 28;
                case NamedSize.Subtitle: return 20;
                case NamedSize.Body: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("The host keeps no isolated storage.");

        public void OpenUriAction(Uri uri) => Console.WriteLine($"[browser] {uri}");

        /// <summary>
        /// Calls back on the main loop every interval until the callback returns false.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback) => loop.Post(async _ =>
        {
            do
            {
                await Task.Delay(interval);
            }
            while (callback());
        }, null);

        public void QuitApplication()
        {
            Console.WriteLine("[app] quit");
        }

        /// <summary>
        /// No native view measures here: text is taken as 8 by 20 units a character.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as InputView)?.Placeholder ?? string.Empty;
            return new SizeRequest(new Size(Math.Min(widthConstraint, 8 * text.Length), Math.Min(heightConstraint, 20)));
        }
    }

    /// <summary>
    /// Sends the animation ticks (about 60 a second) on the main loop while animations run.
    /// </summary>
    class LoopTicker : Ticker
    {
        readonly MainLoop loop;

        Timer timer;

        int posted;

        public LoopTicker(MainLoop loop)
        {
            this.loop = loop;
        }

        protected override void EnableTimer()
        {
            timer = new Timer(_ =>
            {
                if (Interlocked.Exchange(ref posted, 1) == 0)
                    loop.Post(__ =>
                    {
                        posted = 0;
                        SendSignals();
                    }, null);
            }, null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    class HostDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// What the phone shows: the page on screen with its containers, popups above it, and an
    /// open action sheet above all.
    /// </summary>
    public static class Screen
    {
        static List<Page> shown = new List<Page>();

        public static ActionSheetArguments ActionSheet { get; internal set; }

        /// <summary>
        /// Closes the open action sheet with the chosen button text (null: dismissed).
        /// </summary>
        public static void AnswerActionSheet(string choice)
        {
            var sheet = ActionSheet;
            ActionSheet = null;
            sheet?.SetResult(choice);
        }

        /// <summary>
        /// The top modal page or the main page, each navigation page's current page, each
        /// master-detail page's detail (and its master while presented), then the popups.
        /// </summary>
        public static List<Page> ShownPages()
        {
            var pages = new List<Page>();
            var modals = Application.Current?.MainPage?.Navigation.ModalStack;
            var page = modals?.Count > 0 ? modals[modals.Count - 1] : Application.Current?.MainPage;
            while (page != null)
            {
                pages.Add(page);
                if (page is MasterDetailPage masterDetail)
                {
                    if (masterDetail.IsPresented)
                        pages.Add(masterDetail.Master);
                    page = masterDetail.Detail;
                }
                else
                {
                    page = (page as NavigationPage)?.CurrentPage;
                }
            }
            pages.AddRange(PopupNavigation.Instance.PopupStack);
            return pages;
        }

        /// <summary>
        /// Sends Disappearing to each page no longer shown and Appearing to each newly shown one.
        /// </summary>
        internal static void Sync()
        {
            var before = shown;
            shown = ShownPages();
            foreach (var page in Enumerable.Reverse(before).Where(p => !shown.Contains(p)))
                page.SendDisappearing();
            foreach (var page in shown.Where(p => !before.Contains(p)))
            {
                page.IsPlatformEnabled = true;
                page.SendAppearing();
                WatchWebViews(page);
            }
        }

        static readonly ConditionalWeakTable<WebView, object> watched = new ConditionalWeakTable<WebView, object>();

        /// <summary>
        /// A web view on screen loads each source it is given: Navigating, then Navigated.
        /// </summary>
        static void WatchWebViews(Element element)
        {
            if (element is WebView web && !watched.TryGetValue(web, out _))
            {
                watched.Add(web, null);
                web.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == WebView.SourceProperty.PropertyName)
                        Load(web);
                };
                Load(web);
            }
            foreach (var child in element.LogicalChildren)
                WatchWebViews(child);
        }

        static void Load(WebView web)
        {
            if (web.Source == null)
                return;
            var url = (web.Source as UrlWebViewSource)?.Url;
            web.SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, web.Source, url));
            web.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, web.Source, url, WebNavigationResult.Success));
        }
    }
}
