// Stand-in for Xamarin.Forms.Platform.Android (not served here): Forms.Init with the platform
// services that Xamarin.Forms needs to run, FormsAppCompatActivity and the renderer base classes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using App = Android.App.Application;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        /// <summary>Installs the platform services and registers the app's exported renderers and dependencies.</summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Platform.Android.AndroidPlatformServices.Include(activity.GetType().Assembly);
            Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
            Device.Info = new Platform.Android.PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.SystemResources>();
            DependencyService.Register<IDeserializer, Platform.Android.PropertiesStore>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Derives from Activity here, whereas the real FormsAppCompatActivity is an AppCompatActivity.
    /// </summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        /// <summary>Raised by LoadApplication: the phone shows app.MainPage.</summary>
        public static event Action<Application> ApplicationLoaded;
        Application application;

        /// <summary>
        /// No native view is built for the app's pages here; the real LoadApplication renders
        /// MainPage as the activity's content.
        /// </summary>
        protected void LoadApplication(Application app)
        {
            application = app;
            AndroidPlatformServices.Include(app.GetType().Assembly);
            Application.SetCurrentApplication(app);
            ApplicationLoaded?.Invoke(app);
        }

        protected override void OnStart()
        {
            base.OnStart();
            application?.SendStart();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        void SetElement(VisualElement element);
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer
        where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context) { }

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null) old.PropertyChanged -= OnElementPropertyChanged;
            Element = (TElement)element;
            if (Element != null) Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context) { }
        public TNativeView Control { get; private set; }
        /// <summary>
        /// Only stores the control here; the real SetNativeControl also adds it as a child of the
        /// renderer's view group.
        /// </summary>
        protected void SetNativeControl(TNativeView control) => Control = control;
    }

    /// <summary>Device.PlatformServices: main thread and timers on the phone's main-thread context.</summary>
    public class AndroidPlatformServices : IPlatformServices
    {
        /// <summary>Raised by Device.OpenUri (tel:, http: ...).</summary>
        public static event Action<Uri> UriOpened;
        static readonly List<Assembly> included = new List<Assembly>();
        static readonly HttpClient http = new HttpClient();

        /// <summary>Makes an app assembly count for GetAssemblies, loaded or not.</summary>
        internal static void Include(Assembly assembly) { lock (included) if (!included.Contains(assembly)) included.Add(assembly); }

        public bool IsInvokeRequired =>
            App.SynchronizationContext != null && SynchronizationContext.Current != App.SynchronizationContext;
        /// <summary>
        /// Always Light here, whereas the real service follows the phone's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => App.Post(action);

        /// <summary>Repeats every interval on the main thread while the callback returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback) =>
            App.PostDelayed(interval, () => { if (callback()) StartTimer(interval, callback); });

        public Ticker CreateTicker() => new PhoneTicker();

        public Assembly[] GetAssemblies()
        {
            lock (included)
                return AppDomain.CurrentDomain.GetAssemblies().Concat(included)
                    .Where(a => !a.IsDynamic).Distinct().ToArray();
        }

        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
            new[] { 14, 10, 14, 17, 22, 16, 96, 24, 16, 12 }[(int)size];

        /// <summary>
        /// Every name gives Color.Default here, whereas the real service looks the name up among
        /// Android's system colours.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => new ImageCache(); // UriImageSource needs one
        public void OpenUriAction(Uri uri) => UriOpened?.Invoke(uri);
        public void QuitApplication() { }
        /// <summary>
        /// A fixed 100 by 40 for every view, whereas the real service measures the native view
        /// against the constraints.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));
    }

    /// <summary>Animations jump to their end, as with Android's animations switched off.</summary>
    class PhoneTicker : Ticker
    {
        int generation;
        public override bool SystemEnabled => false;
        protected override void EnableTimer() => Tick(++generation);
        protected override void DisableTimer() => generation++;
        void Tick(int g) => App.PostDelayed(TimeSpan.FromMilliseconds(16), () => { if (g == generation) { SendSignals(); Tick(g); } });
    }

    class PhoneInfo : DeviceInfo
    {
        /// <summary>
        /// The same sizes and scale for every phone here, whereas the real DeviceInfo reads the
        /// display's metrics.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary here, whereas the real provider defines the Device.Styles entries
        /// such as the title and body styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>The image cache folder that UriImageSource creates (nothing loads images into it).</summary>
    class ImageCache : IIsolatedStorageFile
    {
        static string Full(string path) => Path.Combine(App.Folder("isolated"), path);
        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult((DateTimeOffset)File.GetLastWriteTime(Full(path)));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    /// <summary>Application.Properties, kept in the isolated storage as on Android.</summary>
    class PropertiesStore : IDeserializer
    {
        static readonly object gate = new object();
        static string FilePath => Path.Combine(App.Folder("isolated"), "PropertyStore.forms");
        static readonly DataContractSerializer serializer = new DataContractSerializer(typeof(Dictionary<string, object>));

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            lock (gate)
            {
                if (!File.Exists(FilePath)) return Task.FromResult<IDictionary<string, object>>(null);
                using var stream = File.OpenRead(FilePath);
                return Task.FromResult((IDictionary<string, object>)serializer.ReadObject(stream));
            }
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            lock (gate)
            {
                using var stream = File.Create(FilePath);
                serializer.WriteObject(stream, new Dictionary<string, object>(properties));
            }
            return Task.CompletedTask;
        }
    }
}
