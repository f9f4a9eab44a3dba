// Stand-in for Xamarin.Essentials Launcher, Share, Browser and Clipboard: what the phone would open or share is written as a line to the console.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Launcher.OpenAsync here only writes the file's path to the console; Xamarin.Essentials hands
    /// the file to another app on the device.
    /// </summary>
    public static class Launcher
    {
        public static Task OpenAsync(OpenFileRequest request)
        {
            Console.Out.WriteLine("[open] " + request.File.FullPath);
            return Task.CompletedTask;
        }

        public static Task<bool> TryOpenAsync(Uri uri)
        {
            Console.Out.WriteLine("[open] " + uri);
            // Always true here, where Xamarin.Essentials reports whether the URI could be opened.
            return Task.FromResult(true);
        }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath) => FullPath = fullPath;
        public string FullPath { get; }
    }

    public static class Share
    {
        public static Task RequestAsync(string text)
        {
            Console.Out.WriteLine("[share] " + text);
            return Task.CompletedTask;
        }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri)
        {
            Console.Out.WriteLine("[browser] " + uri);
            return Task.CompletedTask;
        }
    }

    public static class Clipboard
    {
        /// <summary>
        /// The clipboard is this static field, not the device clipboard.
        /// </summary>
        static string text;

        public static bool HasText => !string.IsNullOrEmpty(text);

        public static Task<string> GetTextAsync() => Task.FromResult(text);

        public static Task SetTextAsync(string value)
        {
            text = value;
            return Task.CompletedTask;
        }
    }
}
