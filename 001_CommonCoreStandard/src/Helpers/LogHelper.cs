using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Common.CoreStandard.Properties;

namespace Common.CoreStandard.Helpers
{
    /// <summary>
    /// The action log: while Settings.IsLoggingEnabled, lines are kept in memory until SaveInFile
    /// appends them to the log file in the app's data folder.
    /// </summary>
    public static class LogHelper
    {
        private static readonly List<string> _lines = new List<string>();

        public static string LogFilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "actions.log");

        public static void WriteToLog(string tag, string message = null, string details = null)
        {
            if (!Settings.IsLoggingEnabled)
            {
                return;
            }

            var line = $"{DateTime.Now:dd.MM.yyyy HH:mm:ss.fff} {tag}";
            if (!string.IsNullOrEmpty(message))
            {
                line += " | " + message;
            }
            if (!string.IsNullOrEmpty(details))
            {
                line += " | " + details;
            }

            lock (_lines)
            {
                _lines.Add(line);
            }
        }

        /// <summary>
        /// Appends the kept lines to the log file and returns its path.
        /// </summary>
        public static Task<string> SaveInFile()
        {
            lock (_lines)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                File.AppendAllLines(LogFilePath, _lines);
                _lines.Clear();
            }

            return Task.FromResult(LogFilePath);
        }

        /// <summary>
        /// Saves the log and uploads the file to the server, telling the user the outcome.
        /// </summary>
        public static async void UploadLogActions()
        {
            string uploadedName = null;
            try
            {
                var path = await SaveInFile();
                uploadedName = await WebServiceHelper.SendFile(path).ExecuteWithLoading(Resources.Loading);
            }
            catch (Exception exception)
            {
                WriteToLog("UploadLogActions", exception.Message, exception.StackTrace);
            }

            ApplicationBase.Current.ShowToast(string.IsNullOrEmpty(uploadedName) ? Resources.CannotUploadLog : Resources.LogUploaded);
        }
    }
}
