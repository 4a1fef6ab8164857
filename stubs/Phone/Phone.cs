// Stand-in for the phone: plays the platform's part for the app, and no more. Forms' platform
// services, showing App.MainPage, the WebView's page loads (navigation events, no page is
// fetched), the back button, alerts and the hub page handing over its token. Input on standard
// input, one line a step.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FendaRex.LanvaLio
{
    public class Phone : IPlatformServices, ISystemResourcesProvider
    {
        readonly Queue<Action> queue = new Queue<Action>();
        WebView view;
        string loaded;
        public App App;
        public string Alert;
        public bool Left;

        public static void Main()
        {
            var phone = new Phone();
            string line;
            while (!phone.Left && (line = Console.ReadLine()) != null)
                phone.Step(line);
        }

        public Phone()
        {
            AppConstants.CheckInURL = Environment.GetEnvironmentVariable("CHECKIN_URL") ?? AppConstants.CheckInURL;
            Device.PlatformServices = this;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(this);
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) =>
            {
                Console.WriteLine("alert: " + (Alert = alert.Message));
                // Every alert is answered at once with false, unlike a device, where DisplayAlert
                // waits for the user's tap.
                alert.SetResult(false);
            });
            App = new App();
            App.PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(App.MainPage)) Show(); };
            Show();
            Run();
        }

        // One step: a URL is a link the user follows, "back" the back button, "token VALUE" the
        // signed-in hub page handing the app its bearer token.
        public void Step(string line)
        {
            if (line == "back")
                Left = !App.MainPage.SendBackButtonPressed();
            else if (line.StartsWith("token "))
                MainPage.BearerToken = line.Substring(6);
            else
                Load(view, line);
            Run();
        }

        void Run()
        {
            while (queue.Count > 0)
                queue.Dequeue()();
            Console.WriteLine(Screen);
        }

        public string Screen => Left ? "the app leaves" : view.IsVisible ? "shows " + loaded
            : string.Join(" ", view.Parent.Descendants().OfType<Label>().Where(label => ((VisualElement)label.Parent).IsVisible).Select(label => label.Text));

        void Show()
        {
            var page = App.MainPage;
            foreach (var element in page.Descendants().OfType<Page>().Concat(new[] { page }))
                element.IsPlatformEnabled = true;
            var shown = view = page.Descendants().OfType<WebView>().First();
            shown.PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(WebView.Source)) Load(shown, ((UrlWebViewSource)shown.Source).Url); };
            if (shown.Source != null)
                Load(shown, ((UrlWebViewSource)shown.Source).Url);
        }

        // The WebView renderer's part: Navigating now, and Navigated once the page has loaded.
        void Load(WebView target, string url)
        {
            // No page is fetched and Navigated always reports Success, where a device's renderer
            // loads the URL and can report a failure.
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, target.Source, url);
            ((IWebViewController)target).SendNavigating(navigating);
            if (!navigating.Cancel)
                queue.Enqueue(() =>
                {
                    if (target != view)
                        return;
                    loaded = url;
                    ((IWebViewController)target).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, target.Source, url, WebNavigationResult.Success));
                });
        }

        public bool IsInvokeRequired => false;
        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;
        /// <summary>
        /// Forms' own platforms report names such as "Android" or "iOS"; this value matches none of
        /// them.
        /// </summary>
        public string RuntimePlatform => "Phone";
        /// <summary>
        /// Actions are only queued until Run drains them rather than posted to a UI thread, so
        /// IsInvokeRequired is always false.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) => queue.Enqueue(action);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        public Ticker CreateTicker() => throw new NotSupportedException();
        public string GetHash(string input) => throw new NotSupportedException();
        public string GetMD5Hash(string input) => throw new NotSupportedException();
        public Color GetNamedColor(string name) => throw new NotSupportedException();
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => throw new NotSupportedException();
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => throw new NotSupportedException();
        public void QuitApplication() => throw new NotSupportedException();
        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
    }
}
