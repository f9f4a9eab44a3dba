// Stand-in for Plugin.SimpleLogger: appends a line to SimpleLogger.log under the app's data folder.
using System;
using System.IO;

namespace Plugin.SimpleLogger
{
    public class CrossSimpleLogger
    {
        public static CrossSimpleLogger Current { get; } = new CrossSimpleLogger();

        public void Info(string message)
        {
            lock (this)
                File.AppendAllText(AppData.PathOf("SimpleLogger.log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} INFO {message}{Environment.NewLine}");
        }
    }
}
