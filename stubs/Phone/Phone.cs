// Stand-in for the Android phone: launches the head's MainLauncher activity, runs the main thread,
// takes typed commands and prints the screen as text (used by Program.cs and by the tests).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Compass;
using Plugin.Connectivity;
using Plugin.Geolocator;
using Plugin.Messaging;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AndroidActivity = Android.App.Activity;
using Droid = Android.App.Application;
using ImageIconButton = Cydanor.CustomRenderer.ImageIconButton;
using Map = Xamarin.Forms.Maps.Map;
using Motion = Android.Views.MotionEventActions;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace Phone;

public sealed class Phone : IDisposable
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(20) };
    const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    readonly MainLoop loop = new();
    readonly List<string> events = new();
    readonly List<AlertArguments> alerts = new();
    readonly Dictionary<Element, object> renderers = new();
    readonly Dictionary<WebView, (string url, string text)> webPages = new();
    int loading;
    Page shownRoot, shown;

    // The phone's devices, fed by the gps, compass, offline and online commands.
    readonly ConnectivityImplementation connectivity = new();
    readonly GeolocatorImplementation gps = new();
    readonly CompassImplementation compass = new();
    readonly MessagingImplementation messaging = new();

    // The phone started last: starting another one switches this one off.
    public static Phone Current { get; private set; }
    public string StorageFolder { get; }
    public Application Application { get; private set; }
    // The page on screen: the top of the navigation stack.
    public Page CurrentPage => Application?.MainPage is NavigationPage nav ? nav.CurrentPage : Application?.MainPage;

    Phone(string storageFolder) { StorageFolder = Path.GetFullPath(storageFolder); }

    // Switches the phone on with its storage in storageFolder and launches the app.
    public static Phone Start(string storageFolder)
    {
        Current?.Dispose();
        var phone = Current = new Phone(storageFolder);
        phone.OnMain(phone.Launch);
        phone.Pump(TimeSpan.Zero);
        return phone;
    }

    void Launch()
    {
        Directory.CreateDirectory(StorageFolder);
        Droid.StorageRoot = StorageFolder;
        Droid.SynchronizationContext = loop;
        CrossConnectivity.Current = connectivity;
        CrossGeolocator.Current = gps;
        CrossCompass.Current = compass;
        CrossMessaging.Current = messaging;
        connectivity.SetConnected(true);
        ((SmsTask)messaging.SmsMessenger).Sent += OnSms;
        AndroidPlatformServices.UriOpened += OnUri;
        FormsAppCompatActivity.ApplicationLoaded += OnLoaded;
        MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, OnAlert);

        // A new process starts with App's statics at their defaults (it caches the token and database there).
        foreach (var f in typeof(Cydanor.App).GetFields(All & ~BindingFlags.Instance))
            if (!f.IsLiteral && !f.IsInitOnly)
                f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);

        var launcher = Assembly.Load(new AssemblyName("Cydanor.Droid")).GetTypes().Single(t =>
            typeof(AndroidActivity).IsAssignableFrom(t) && t.GetCustomAttribute<Android.App.ActivityAttribute>()?.MainLauncher == true);
        ((AndroidActivity)Activator.CreateInstance(launcher, true)).PerformCreate(null);
    }

    public void Dispose()
    {
        ((SmsTask)messaging.SmsMessenger).Sent -= OnSms;
        AndroidPlatformServices.UriOpened -= OnUri;
        FormsAppCompatActivity.ApplicationLoaded -= OnLoaded;
        MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
        if (Current == this) Current = null;
    }

    void OnLoaded(Application app) => Application = app;
    void OnUri(Uri uri) => Event("opened: " + uri);
    void OnSms(string to, string message) => Event($"sms to {to}: {Flat(message)}");
    void Event(string line) { lock (events) events.Add(line); }

    // Only alerts of this app's pages: an earlier app in the same process may still send some.
    void OnAlert(Page sender, AlertArguments args)
    {
        Element e = sender;
        while (e != null && e is not Xamarin.Forms.Application) e = e.Parent;
        if (e != null && e == Application)
            lock (alerts) alerts.Add(args);
    }

    AlertArguments Alert { get { lock (alerts) return alerts.FirstOrDefault(); } }

    void Answer(AlertArguments alert, bool result)
    {
        lock (alerts) alerts.Remove(alert);
        alert.SetResult(result);
    }

    // ---- commands ----

    // Runs one command on the main thread, lets the app settle, and returns the screen.
    public string Run(string command)
    {
        command = (command ?? "").Trim();
        var verb = command.Split(' ')[0].ToLowerInvariant();
        var arg = command.Substring(verb.Length).Trim();
        var wait = TimeSpan.Zero;
        OnMain(() =>
        {
            switch (verb)
            {
                case "tap": Tap(arg); break;
                case "type": TypeInto(arg); break;
                case "back": Back(); break;
                case "gps":
                    var p = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    gps.SetPosition(double.Parse(p[0], Inv), double.Parse(p[1], Inv));
                    break;
                case "compass": compass.SetHeading(double.Parse(arg, Inv)); break;
                case "offline": connectivity.SetConnected(false); break;
                case "online": connectivity.SetConnected(true); break;
                case "wait": wait = TimeSpan.FromSeconds(double.Parse(arg, Inv)); break;
                case "quit": case "": break;
                default: Event("unknown command: " + command); break;
            }
        });
        Pump(wait);
        return Screen();
    }

    void Tap(string text)
    {
        if (Alert is AlertArguments alert)
        {
            if (Same(alert.Accept, text) || Same(alert.Cancel, text)) Answer(alert, Same(alert.Accept, text));
            else Event($"not found: {text} (an alert is up)");
            return;
        }
        var all = Visible(CurrentPage).ToList();
        if (all.OfType<Button>().FirstOrDefault(b => Same(ButtonText(b), text)) is Button button)
        {
            // The click goes straight to the button, so Pressed and Released are not raised,
            // unlike a finger on a phone, whose touch the button's renderer turns into Pressed,
            // Released and then Clicked.
            if (button.IsEnabled) ((IButtonController)button).SendClicked();
            else Event("disabled: " + text);
        }
        else if (all.OfType<Label>().FirstOrDefault(l => Same(LabelText(l), text) && Taps(l).Any()) is Label label)
            foreach (var g in Taps(label)) g.SendTapped(label);
        else if (all.OfType<Switch>().FirstOrDefault(s => Same("switch", text) ||
                     (s.Parent as Layout<View>)?.Children.OfType<Label>().Any(l => l.IsVisible && Same(LabelText(l), text)) == true) is Switch sw)
            sw.IsToggled = !sw.IsToggled;
        else if (all.OfType<ImageIconButton>().FirstOrDefault(b => Same(b.Text, text)) is ImageIconButton ib)
        {
            // The finger goes down and up on the renderer, which turns that into the button's click.
            var view = (Android.Views.View)Renderer(ib);
            view.DispatchTouchEvent(new Android.Views.MotionEvent(Motion.Down));
            view.DispatchTouchEvent(new Android.Views.MotionEvent(Motion.Up));
        }
        else if (RowFor(all, text) is (ListView list, int index, ViewCell cell))
            list.NotifyRowTapped(0, index, cell);
        else if (all.OfType<Button>().FirstOrDefault(b => b.IsEnabled && Has(ButtonText(b), text)) is Button part)
            ((IButtonController)part).SendClicked();
        else
            Event("not found: " + text);
    }

    static List<TapGestureRecognizer> Taps(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();

    (ListView, int, ViewCell)? RowFor(List<Element> all, string text) => all.OfType<ListView>()
        .SelectMany(list => Items(list).Select((item, i) => (list, i, MakeCell(list, item))))
        .Where(row => CellLines(row.Item3).Any(l => Has(l, text))).Cast<(ListView, int, ViewCell)?>().FirstOrDefault();

    // FIELD may hold spaces: the longest placeholder that starts the argument wins.
    void TypeInto(string arg)
    {
        if (Alert != null) { Event("not typed: an alert is up"); return; }
        var entry = Visible(CurrentPage).OfType<Entry>()
            .Where(e => !string.IsNullOrEmpty(e.Placeholder) &&
                        (Same(e.Placeholder, arg) || arg.StartsWith(e.Placeholder + " ", StringComparison.OrdinalIgnoreCase)))
            .OrderByDescending(e => e.Placeholder.Length).FirstOrDefault();
        if (entry == null) { Event("not found: " + arg); return; }
        // The text is set in one step, so TextChanged fires once with the whole value and no
        // Focused, Unfocused or Completed event is raised, unlike typing on a phone's keyboard.
        entry.Text = arg.Length > entry.Placeholder.Length ? arg.Substring(entry.Placeholder.Length + 1) : "";
    }

    // The hardware back button: it closes an alert, else goes to the page (NavigationPage pops).
    void Back()
    {
        if (Alert is AlertArguments alert) Answer(alert, false);
        else if (Application?.MainPage?.SendBackButtonPressed() != true) Event("back: nothing to go back to");
    }

    // ---- the main thread ----

    void OnMain(Action action)
    {
        var previous = SynchronizationContext.Current;
        loop.Owner = Environment.CurrentManagedThreadId;
        SynchronizationContext.SetSynchronizationContext(loop);
        try { Guard(action); }
        finally { SynchronizationContext.SetSynchronizationContext(previous); }
    }

    // What would crash the app on a phone is printed as an error line (and its stack to stderr).
    void Guard(Action action)
    {
        try { action(); }
        catch (Exception e)
        {
            Event($"error: {e.GetType().Name}: {Flat(e.Message)}");
            Console.Error.WriteLine(e);
        }
    }

    // Runs the main loop for at least `atLeast`, then until it is quiet: no work for 300 ms,
    // and no busy indicator on screen (unless an alert waits for an answer); at most 30 s more.
    void Pump(TimeSpan atLeast) => OnMain(() =>
    {
        var clock = Stopwatch.StartNew();
        var lastWork = TimeSpan.Zero;
        while (clock.Elapsed < atLeast + TimeSpan.FromSeconds(30))
        {
            // Posted work runs only while Pump runs, that is within Start and each Run, so between
            // commands the app's main thread stands still, where a phone's main looper keeps
            // running.
            bool worked = loop.TryTake(50, out var work), changed = false;
            if (worked) Guard(work);
            Guard(() => changed = Settle());
            if (worked || changed) lastWork = clock.Elapsed;
            else if (clock.Elapsed >= atLeast && clock.Elapsed - lastWork >= TimeSpan.FromMilliseconds(300)
                     && loading == 0 && (Alert != null || !Busy()))
                return;
        }
        Event("still busy after 30 s");
    });

    // What the platform does between work items: pages appear and disappear, new elements
    // get their renderers, web views load. True when it did anything.
    bool Settle()
    {
        if (Application?.MainPage is not Page root) return false;
        bool changed = false;
        foreach (var page in root.Navigation.NavigationStack.Append(root))
            page.IsPlatformEnabled = true; // so that DisplayAlert reaches the phone at once
        if (root != shownRoot)
        {
            shownRoot?.SendDisappearing();
            shownRoot = root;
            shown = CurrentPage;
            root.SendAppearing();
            changed = true;
        }
        else if (CurrentPage != shown)
        {
            shown?.SendDisappearing();
            shown = CurrentPage;
            shown?.SendAppearing();
            changed = true;
        }
        foreach (var element in Visible(CurrentPage).ToList())
        {
            // Renderers are made once each and only for elements that are visible and have a
            // registered handler type, so an element hidden so far has none, whereas the Android
            // platform also builds renderers for hidden children.
            if (element is VisualElement v && !renderers.ContainsKey(v) && Registrar.Registered.GetHandlerType(v.GetType()) != null)
            {
                Renderer(v);
                changed = true;
            }
            if (element is WebView web && web.Source is UrlWebViewSource src && src.Url != null &&
                (!webPages.TryGetValue(web, out var had) || had.url != src.Url))
            {
                Load(web, src);
                changed = true;
            }
        }
        return changed;
    }

    object Renderer(VisualElement element)
    {
        if (renderers.TryGetValue(element, out var made)) return made;
        var type = Registrar.Registered.GetHandlerType(element.GetType());
        var renderer = type.GetConstructor(All, null, new[] { typeof(Android.Content.Context) }, null) != null
            ? Activator.CreateInstance(type, All, null, new object[] { Droid.Context }, null)
            : Activator.CreateInstance(type, true);
        renderers[element] = renderer;
        ((IVisualElementRenderer)renderer).SetElement(element);
        return renderer;
    }

    // The web view loads its URL as a browser would: Navigating, the page, Navigated.
    void Load(WebView web, UrlWebViewSource source)
    {
        var url = source.Url;
        webPages[web] = (url, "(loading)");
        ((IWebViewController)web).SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url));
        loading++;
        Task.Run(async () =>
        {
            string text; var result = WebNavigationResult.Success;
            // The page is fetched with HttpClient and kept only as its text: no scripts run,
            // nothing is rendered and links inside it cannot be followed, unlike an Android
            // WebView.
            try { text = HtmlText(await Http.GetStringAsync(url)); }
            catch (Exception e) { text = "(failed: " + Flat(e.Message) + ")"; result = WebNavigationResult.Failure; }
            loop.Post(_ =>
            {
                loading--;
                if (webPages.TryGetValue(web, out var now) && now.url == url) webPages[web] = (url, text);
                ((IWebViewController)web).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, result));
            }, null);
        });
    }

    bool Busy() => CurrentPage is Page page && (page.IsBusy || Visible(page).OfType<ActivityIndicator>().Any(a => a.IsRunning));

    // ---- the screen ----

    // What happened since the last command (opened URIs, SMS, errors), the alert on
    // screen, then the page: one line per visible element.
    public string Screen()
    {
        var lines = new List<string>();
        lock (events) { lines.AddRange(events); events.Clear(); }
        OnMain(() =>
        {
            if (Alert is AlertArguments a)
                lines.Add($"alert: {a.Title} / {a.Message}" + (a.Accept != null ? $" [{a.Accept}]" : "") + (a.Cancel != null ? $" [{a.Cancel}]" : ""));
            var page = CurrentPage;
            lines.Add("page: " + (page == null ? "(none)" : page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " - " + page.Title)));
            foreach (var element in Visible(page).ToList())
            {
                try { lines.AddRange(Lines(element).ToList()); }
                catch (Exception e) { lines.Add($"error: {e.GetType().Name}: {Flat(e.Message)}"); }
            }
        });
        return string.Join("\n", lines);
    }

    IEnumerable<string> Lines(Element element)
    {
        switch (element)
        {
            case ActivityIndicator busy when busy.IsRunning: yield return "busy"; break;
            case ImageIconButton ib: yield return $"image button: {ib.Text} ({ImageName(ib.Background)}, {ImageName(ib.Icon)})"; break;
            case Button b: yield return "button: " + ButtonText(b) + (b.IsEnabled ? "" : " (disabled)"); break;
            case Label l when LabelText(l) != "": yield return "label: " + LabelText(l); break;
            case Entry e: yield return $"entry: {e.Placeholder} = " + (e.IsPassword && !string.IsNullOrEmpty(e.Text) ? "****" : e.Text); break;
            case Switch s: yield return "switch: " + (s.IsToggled ? "on" : "off"); break;
            case Image i when i.Source != null: yield return "image: " + SourceName(i.Source); break;
            case WebView w:
                var url = (w.Source as UrlWebViewSource)?.Url;
                yield return "web: " + url;
                if (url != null && webPages.TryGetValue(w, out var page) && page.url == url) yield return "  " + page.text;
                break;
            case Map map:
                var native = (renderers.GetValueOrDefault(map) as Xamarin.Forms.Maps.Android.MapRenderer)?.NativeMap;
                if (native == null) { yield return "map: loading"; break; }
                yield return "map:";
                foreach (var m in native.Markers)
                    yield return $"marker: {m.Title} ({Num(m.Position.Latitude)}, {Num(m.Position.Longitude)})";
                foreach (var p in native.Polylines.Select(p => p.Points))
                    yield return $"route: {p.Count} points" + (p.Count == 0 ? "" :
                        $" from {Num(p[0].Latitude)}, {Num(p[0].Longitude)} to {Num(p[^1].Latitude)}, {Num(p[^1].Longitude)}");
                var c = native.CameraPosition;
                yield return $"camera: {Num(c.Target.Latitude)}, {Num(c.Target.Longitude)} zoom {c.Zoom.ToString("0.#", Inv)} bearing {c.Bearing.ToString("0.#", Inv)}";
                break;
            case ListView list:
                var items = Items(list).ToList();
                yield return $"list: {items.Count} rows";
                for (int n = 0; n < items.Count; n++)
                {
                    yield return $"row {n + 1}:";
                    foreach (var line in CellLines(MakeCell(list, items[n]))) yield return "  " + line;
                }
                break;
        }
    }

    static IEnumerable<object> Items(ListView list) => list.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>();

    // The row's cell, as the ListView's ItemTemplate makes it.
    static ViewCell MakeCell(ListView list, object item)
    {
        // Each call builds a fresh cell from the template for every item, so all rows are read
        // however many there are, and a row's own state is not kept from one command to the next;
        // a real ListView makes only the rows in view and reuses them.
        var cell = (ViewCell)list.ItemTemplate.CreateContent();
        cell.BindingContext = item;
        return cell;
    }

    IEnumerable<string> CellLines(ViewCell cell) => Visible(cell.View).SelectMany(Lines);

    // The element and, depth first, its visible descendants; a grid's children by row and column.
    static IEnumerable<Element> Visible(Element element)
    {
        // Only IsVisible hides an element here: one scrolled out of view, covered by another or
        // fully transparent is still listed and can be tapped.
        if (element == null || element is VisualElement v && !v.IsVisible) yield break;
        yield return element;
        IEnumerable<Element> children = element switch
        {
            ContentPage page => new[] { page.Content },
            ScrollView scroll => new[] { scroll.Content },
            ContentView content => new[] { content.Content },
            Grid grid => grid.Children.OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn),
            Layout layout => ((ILayoutController)layout).Children,
            _ => Enumerable.Empty<Element>(),
        };
        foreach (var child in children.ToList())
            foreach (var e in Visible(child))
                yield return e;
    }

    static string ButtonText(Button b) => !string.IsNullOrEmpty(b.Text) ? Flat(b.Text) : b.ImageSource != null ? SourceName(b.ImageSource) : "";

    static string LabelText(Label l)
    {
        var text = l.Text ?? l.FormattedText?.ToString() ?? "";
        return l is Plugin.HtmlLabel.HtmlLabel ? HtmlText(text) : Flat(text);
    }

    static string SourceName(ImageSource source) => source switch
    {
        FileImageSource f => ImageName(f.File),
        UriImageSource u => u.Uri?.ToString(),
        _ => source.GetType().Name,
    };

    // The name, with MISSING when Resources/drawable has no image of that name (Android
    // finds drawables by the name without its extension). URLs and full paths are left as they are.
    static string ImageName(string name)
    {
        if (string.IsNullOrEmpty(name) || name.Contains("://") || Path.IsPathRooted(name)) return name;
        var folder = Path.Combine(AppContext.BaseDirectory, "Resources", "drawable");
        var stem = Path.GetFileNameWithoutExtension(name);
        bool present = Directory.Exists(folder) && Directory.EnumerateFiles(folder).Any(f => Path.GetFileNameWithoutExtension(f) == stem);
        return present ? name : name + " MISSING";
    }

    static bool Same(string a, string b) => a != null && string.Equals(Flat(a), Flat(b), StringComparison.OrdinalIgnoreCase);
    static bool Has(string a, string b) => a.Contains(Flat(b), StringComparison.OrdinalIgnoreCase);
    static string Num(double d) => d.ToString("0.#####", Inv);
    static string Flat(string s) => Regex.Replace(s ?? "", @"\s+", " ").Trim();

    static string HtmlText(string html)
    {
        html = Regex.Replace(html ?? "", @"<(script|style|head)\b.*?</\1\s*>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        html = Regex.Replace(html, @"</?(br|p|div|li|ul|ol|h[1-6]|tr|td|th|table|section|header|footer)\b[^>]*>", " ", RegexOptions.IgnoreCase);
        return Flat(WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", "")));
    }

    // The main thread's queue: posts wait here until the phone pumps them.
    sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new();
        public int Owner;

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Environment.CurrentManagedThreadId == Owner) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Post(_ => { try { d(state); } finally { done.Set(); } }, null);
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;

        public bool TryTake(int milliseconds, out Action work) => queue.TryTake(out work, milliseconds);
    }
}
