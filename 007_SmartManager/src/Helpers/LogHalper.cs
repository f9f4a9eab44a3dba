/*
 * Writes text to log.txt in the documents folder, replacing the file's contents on every call.
 */
namespace SmartManager.Helpers
{
    using System;
    using System.IO;

    public class LogHalper
    {
        public static void WriteText(string text)
        {

            string fname = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "log.txt");
            File.WriteAllText(fname, text);
        }
    }
}
