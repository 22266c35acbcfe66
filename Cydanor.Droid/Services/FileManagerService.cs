/*
 * Maps a file URI to a path of the same file name in the app's external Downloads folder, and
 * wraps plain existence and delete checks on a full path.
 */
using System.IO;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Net;
using Cydanor.Services;
[assembly: Xamarin.Forms.Dependency(typeof(Cydanor.Droid.Services.FileManagerService))]

namespace Cydanor.Droid.Services
{
    public class FileManagerService : IFileManager
    {
		public string GetPath(string filePath)
        {
            // Keeps only the last path segment. For example, a URI path of a/b/report.pdf gives
            // report.pdf, and any query string is dropped.
            var fileName = Uri.Parse(filePath).Path.Split('/').Last();
			Android.Content.Context context = Android.App.Application.Context;
            var root = context.GetExternalFilesDir(Environment.DirectoryDownloads).AbsolutePath;
            return Path.Combine(root, fileName);
        }

        public bool FileExists(string filePath) => File.Exists(filePath);

        public void DeleteFile(string filePath) => File.Delete(filePath);
    }

    
}
