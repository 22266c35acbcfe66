// Stand-in for Plugin.DownloadManager (not served here): downloads for real with HttpClient into
// PathNameForDownloadedFile(file), and raises the Status changes after Start has returned, on the
// SynchronizationContext that was current at Start (else on the worker thread).
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.DownloadManager.Abstractions
{
    public enum DownloadFileStatus { INITIALIZED, PENDING, RUNNING, PAUSED, COMPLETED, CANCELED, FAILED }

    public interface IDownloadFile : INotifyPropertyChanged
    {
        string Url { get; }
        DownloadFileStatus Status { get; }
    }

    public interface IDownloadManager
    {
        Func<IDownloadFile, string> PathNameForDownloadedFile { get; set; }
        IDownloadFile CreateDownloadFile(string url);
        void Start(IDownloadFile file, bool mobileNetworkAllowed = true);
    }
}

namespace Plugin.DownloadManager
{
    using Plugin.DownloadManager.Abstractions;

    public static class CrossDownloadManager
    {
        /// <summary>Settable so that a fresh phone can start from a fresh state.</summary>
        public static IDownloadManager Current { get; set; } = new DownloadManagerImplementation();
    }

    public class DownloadFileImplementation : IDownloadFile
    {
        public DownloadFileImplementation(string url) { Url = url; }
        public string Url { get; }
        public DownloadFileStatus Status { get; private set; } = DownloadFileStatus.INITIALIZED;
        public event PropertyChangedEventHandler PropertyChanged;

        internal void SetStatus(DownloadFileStatus status, SynchronizationContext context)
        {
            void Raise()
            {
                Status = status;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status)));
            }
            if (context != null)
                context.Post(_ => Raise(), null);
            else
                Raise();
        }
    }

    public class DownloadManagerImplementation : IDownloadManager
    {
        static readonly HttpClient http = new HttpClient();

        public Func<IDownloadFile, string> PathNameForDownloadedFile { get; set; }

        public IDownloadFile CreateDownloadFile(string url) => new DownloadFileImplementation(url);

        /// <summary>
        /// mobileNetworkAllowed is ignored and the connectivity state is never consulted, so this
        /// stub downloads even after the offline command; the plugin passes the flag to Android's
        /// download manager, which keeps the download to Wi-Fi when it is false.
        /// </summary>
        public void Start(IDownloadFile file, bool mobileNetworkAllowed = true)
        {
            var f = (DownloadFileImplementation)file;
            var context = SynchronizationContext.Current;
            string path = null, part = null;
            try { path = PathNameForDownloadedFile?.Invoke(f); } catch (Exception) { }
            Task.Run(async () =>
            {
                try
                {
                    f.SetStatus(DownloadFileStatus.RUNNING, context);
                    using (var response = await http.GetAsync(f.Url))
                    {
                        response.EnsureSuccessStatusCode();
                        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                        part = path + ".part";
                        using (var output = File.Create(part))
                            await response.Content.CopyToAsync(output);
                    }
                    File.Move(part, path, true);
                    f.SetStatus(DownloadFileStatus.COMPLETED, context);
                }
                catch (Exception)
                {
                    if (part != null)
                        try { File.Delete(part); } catch (IOException) { }
                    f.SetStatus(DownloadFileStatus.FAILED, context);
                }
            });
        }
    }
}
