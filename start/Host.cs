/*
 * Stand-in for the Android host (MainActivity and Forms.Init): a platform service for
 * Xamarin.Forms, the system resources, a file that keeps Application.Properties between runs,
 * and the services a head registers with DependencyService, each printing what it is asked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BolsaSanidadCV.FirebaseService;
using BolsaSanidadCValenciana.Analytics;
using BolsaSanidadCValenciana.Modals;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BolsaSanidadCV.Start
{
    public static class Host
    {
        static bool initialized;

        /// <summary>Where Application.Properties are kept; BOLSA_PROPERTIES overrides it.</summary>
        public static string PropertiesFile =>
            Environment.GetEnvironmentVariable("BOLSA_PROPERTIES")
            ?? Path.Combine(Path.GetTempPath(), "bolsasanidadcv.properties.json");

        public static Action<string> Log = Console.WriteLine;

        /// <summary>The button that the user presses in an alert with two: true for accept.</summary>
        public static bool AlertAnswer;

        /// <summary>What Forms.Init does on Android, and the services that the head registers.</summary>
        public static void Init()
        {
            if (initialized) return;
            initialized = true;
            Device.PlatformServices = new PlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, PropertiesFileStore>();
            DependencyService.Register<IModalPopup, ModalPopup>();
            DependencyService.Register<IAnalyticsService, Analytics>();
            DependencyService.Register<IMessaging, Messaging>();
            // A page's DisplayAlert, shown and answered at once: cancel, unless AlertAnswer says accept.
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Host), "Xamarin.SendAlert", (page, alert) =>
            {
                Log($"alert: {alert.Title}: {alert.Message}");
                alert.SetResult(AlertAnswer && alert.Accept != null);
            });
        }

        /// <summary>Runs the app's start as the Android host does and returns it.</summary>
        public static App Start(string page)
        {
            Init();
            var app = new App(page);
            Application.Current = app;
            app.SendStart();
            return app;
        }

        /// <summary>The browser behind each WebView of a shown page.</summary>
        public static readonly Dictionary<WebView, Browser> Browsers = new Dictionary<WebView, Browser>();

        /// <summary>What a renderer does for a page it puts on screen: its alerts are sent, its web views browse, and it appears.</summary>
        public static Page Show(Page page)
        {
            page.IsPlatformEnabled = true;
            foreach (var view in Descendants(page).OfType<WebView>())
                Browsers[view] = new Browser(view);
            page.SendAppearing();
            return page;
        }

        /// <summary>What a renderer does when the user taps the button with the given image.</summary>
        public static void Tap(Page page, string image)
        {
            var button = Descendants(page).OfType<Button>().First(b => b.ImageSource is FileImageSource f && f.File == image);
            ((IButtonController)button).SendClicked();
        }

        /// <summary>An element and all that it holds, as a renderer walks them.</summary>
        public static IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(element.LogicalChildren.SelectMany(Descendants));

        /// <summary>The page that is shown: a root page's detail, a navigation page's top page.</summary>
        public static Page ShownPage(Page page)
        {
            if (page is MasterDetailPage md) return ShownPage(md.Detail);
            if (page is NavigationPage nav) return nav.CurrentPage;
            return page;
        }
    }

    class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => false;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => action();
        public Ticker CreateTicker() => new HostTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) =>
            BitConverter.ToString(MD5.HashData(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLowerInvariant();
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
        public Color GetNamedColor(string name) => Color.Default;
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new System.Net.Http.HttpClient().GetStreamAsync(uri);
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => Host.Log("open " + uri);
        public void QuitApplication() => Host.Log("quit");
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => { if (!callback()) timer.Dispose(); }, null, interval, interval);
        }
    }

    class HostTicker : Ticker
    {
        Timer timer;
        protected override void EnableTimer() => timer = new Timer(_ => SendSignals(), null, 16, 16);
        protected override void DisableTimer() => timer?.Dispose();
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    class PropertiesFileStore : IDeserializer
    {
        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> properties = File.Exists(Host.PropertiesFile)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(Host.PropertiesFile))
                : new Dictionary<string, object>();
            return Task.FromResult(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            File.WriteAllText(Host.PropertiesFile, JsonConvert.SerializeObject(properties));
            return Task.CompletedTask;
        }
    }

    class ModalPopup : IModalPopup
    {
        public void Show(string message) => Host.Log("popup: " + message);
        public void Hidden() => Host.Log("popup hidden");
    }

    class Analytics : IAnalyticsService
    {
        public void LogEvent(string eventId) => Host.Log("analytics: " + eventId);
        public void LogEvent(string eventId, string paramName, string value) => Host.Log($"analytics: {eventId} {paramName}={value}");
        public void LogEvent(string eventId, IDictionary<string, string> parameters) => Host.Log($"analytics: {eventId} {JsonConvert.SerializeObject(parameters)}");
    }

    class Messaging : IMessaging
    {
        public void Subscribe(string topic) => Host.Log("subscribe: " + topic);
        public void Unsubscribe(string topic) => Host.Log("unsubscribe: " + topic);
        public void Send(string message, string to, string from, string userPost) => Host.Log($"send to {to}: {message}");
        public void SendPuntosLlamamiento(string message, string to, string from, string userPuntosLlamamiento, string categoriaSelected, string departamentoSelected) =>
            Host.Log($"send to {to}: {message} ({categoriaSelected}, {departamentoSelected})");
    }
}
