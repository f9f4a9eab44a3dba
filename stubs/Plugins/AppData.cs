// Shared by the Plugin.* stand-ins: the app's data folder and the phone's file viewer.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Plugin
{
    static class AppData
    {
        internal static string PathOf(string name) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), name);

        // The callers pass either a path or a JSON object {"FILEPATH": ..., "FILENAME": ...}; the viewer is a line on the console.
        internal static void Open(string file)
        {
            var path = file.TrimStart().StartsWith("{") ? (string)JObject.Parse(file)["FILEPATH"] : file;
            if (!File.Exists(path))
                throw new FileNotFoundException(path);
            Console.Out.WriteLine("[open] " + path);
        }

        // The file the user picks: the path the picker is fed with, or null (cancelled) when there is none.
        internal static string Picked(string path) => !string.IsNullOrEmpty(path) && File.Exists(path) ? path : null;
    }
}
