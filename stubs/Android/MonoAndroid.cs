// Stand-in for Mono.Android (not served here): activities, context and storage, Uri, Color, touch
// events and views, as far as the Android head calls them. The phone stand-in drives them.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Activity : Android.Content.Context
    {
        /// <summary>Raised when an activity is created, before its OnCreate: the last one raised is on screen.</summary>
        public static event Action<Activity> Started;

        /// <summary>What Android does on launch: OnCreate, then OnStart.</summary>
        public void PerformCreate(Android.OS.Bundle savedInstanceState)
        {
            Started?.Invoke(this);
            OnCreate(savedInstanceState);
            // Android runs these callbacks later, on its main thread, and follows OnStart with
            // OnResume; this stub calls OnCreate and OnStart at once, on the caller's thread, and
            // never calls OnResume.
            OnStart();
        }

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
    }

    public class Application : Android.Content.Context
    {
        /// <summary>The phone's main-thread context, set by the phone before anything starts.</summary>
        public static SynchronizationContext SynchronizationContext { get; set; }
        /// <summary>The folder that is the phone's storage.</summary>
        public static string StorageRoot { get; set; } = Path.Combine(Path.GetTempPath(), "android-storage");
        public static Android.Content.Context Context { get; } = new Application();

        internal static void Post(Action action)
        {
            var context = SynchronizationContext ?? SynchronizationContext.Current;
            if (context != null) context.Post(_ => action(), null);
            else ThreadPool.QueueUserWorkItem(_ => action());
        }

        internal static void PostDelayed(TimeSpan delay, Action action) =>
            Task.Delay(delay).ContinueWith(_ => Post(action));

        internal static string Folder(params string[] parts)
        {
            var path = Path.Combine(StorageRoot, Path.Combine(parts));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}

namespace Android.Content
{
    public class Context
    {
        public Java.IO.File GetExternalFilesDir(string type) =>
            new Java.IO.File(Android.App.Application.Folder("external", type ?? ""));

        /// <summary>Creates the intent's activity and launches it at once.</summary>
        public void StartActivity(Intent intent) =>
            ((Android.App.Activity)Activator.CreateInstance(intent.ActivityType, true)).PerformCreate(null);
    }

    public class Intent
    {
        public Intent(Context packageContext, Type type) { ActivityType = type; }
        public Type ActivityType { get; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }
}

namespace Android.OS
{
    /// <summary>
    /// This Bundle holds nothing, unlike Android's, which carries saved key-value state into
    /// OnCreate.
    /// </summary>
    public class Bundle { }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;
        Uri(string text) { this.text = text; }

        /// <summary>Of a URL the part after the host, of a plain file name the name.</summary>
        public string Path
        {
            get
            {
                var p = text.Split('?', '#')[0];
                int scheme = p.IndexOf("://", StringComparison.Ordinal), slash = scheme < 0 ? 0 : p.IndexOf('/', scheme + 3);
                if (scheme >= 0) p = slash < 0 ? "" : p.Substring(slash);
                return System.Uri.UnescapeDataString(p);
            }
        }

        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => text;
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;
        Color(int argb) { this.argb = argb; }
        public static Color Argb(int alpha, int red, int green, int blue) =>
            new Color((alpha & 255) << 24 | (red & 255) << 16 | (green & 255) << 8 | (blue & 255));
        public int ToArgb() => argb;
    }
}

namespace Android.Views
{
    [Flags]
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, Mask = 255 }

    public class MotionEvent
    {
        public MotionEvent(MotionEventActions action) { Action = action; }
        public MotionEventActions Action { get; }
    }

    public class View
    {
        public View(Android.Content.Context context) { Context = context; }
        public Android.Content.Context Context { get; }

        public event EventHandler<TouchEventArgs> Touch;

        /// <summary>Delivers a touch (the phone's finger) to the Touch handlers.</summary>
        public bool DispatchTouchEvent(MotionEvent e)
        {
            var args = new TouchEventArgs(true, e);
            Touch?.Invoke(this, args);
            return Touch != null && args.Handled;
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Android.Content.Context context) : base(context) { }
    }
}

namespace Java.IO
{
    public class File
    {
        readonly string path;
        public File(string path) { this.path = path; }
        /// <summary>
        /// System.IO.Path.GetFullPath also resolves "." and ".." segments, which Java's
        /// getAbsolutePath leaves in the path.
        /// </summary>
        public string AbsolutePath => System.IO.Path.GetFullPath(path);
    }
}

// Namespaces that the head only imports.
namespace Android.Runtime { internal class Imported { } }
namespace Android.Widget { internal class Imported { } }
namespace Android.Util { internal class Imported { } }
namespace Android.Views.InputMethods { internal class Imported { } }
