/*
 * Maps file extensions to Apple uniform type identifier strings. The table is built on first use
 * through Lazy and holds extension-to-type pairs plus reverse type-to-extension pairs in one
 * case-insensitive dictionary. GetExtensionType makes sure its argument starts with a dot, looks
 * it up, and falls back to public.content for anything not in the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace SmartManager.Tools
{
    public static class FileExtensionService
    {
        private const string _dot = ".";
        /// <summary>
        /// Returned for any extension missing from the table.
        /// </summary>
        public const string DefaultExtensionType = "public.content";

        /// <summary>
        /// Lazy defers building until the first lookup, and its default mode runs buildMappings at
        /// most once, even when threads race.
        /// </summary>
        private static readonly Lazy<IDictionary<string, string>> _mappings =
                new Lazy<IDictionary<string, string>>(buildMappings);

        private static IDictionary<string, string> buildMappings()
        {
            // OrdinalIgnoreCase makes ".PDF" and ".pdf" find the same entry.
            var mappings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                {  ".txt", "public.plain-text"  },
                {  ".rtf", "public.rtf"  },
                {  ".html","public.html"  },
                {  ".htm", "public.html"  },
                {  ".xml", "public.xml"  },
                {  ".vcf", "public.vcard"  },
                {  ".vcard", "public.vcard"  },
                {  ".jpg", "public.jpeg"  },
                {  ".jpeg", "public.jpeg"  },
                {  ".jp2", "public.jpeg-2000"  },
                {  ".tif", "public.tiff"  },
                {  ".tiff", "public.tiff"  },
                {  ".pic", "com.apple.pict"  },
                {  ".pct", "com.apple.pict"  },
                {  ".pict", "com.apple.pict"  },
                {  ".pntg", "com.apple.macpaint-image"  },
                {  ".png", "public.png"  },
                {  ".xbm", "public.xbitmap-image"  },
                {  ".qif", "com.apple.quicktime-image"  },
                {  ".qtif", "com.apple.quicktime-image"  },
                {  ".icns", "com.apple.icns"  },
                {  ".mov", "com.apple.quicktime-movie"  },
                {  ".qt", "com.apple.quicktime-movie"  },
                {  ".avi", "public.avi"  },
                {  ".vfw", "public.avi"  },
                {  ".mpg", "public.movie"  },
                {  ".mpeg", "public.movie"  },
                {  ".m75", "public.movie"  },
                {  ".m15", "public.movie"  },
                {  ".mp4", "public.mpeg-4"  },
                {  ".3gp", "public.3gpp"  },
                {  ".3gpp", "public.3gpp"  },
                {  ".3gp2", "public.3gpp2"  },
                {  ".3g2", "public.3gpp2"  },
                {  ".mp3", "public.mp3"  },
                {  ".m4a", "public.mpeg-4-audio"  },
                {  ".m4p", "com.apple.protected-mpeg-4-audio"  },
                {  ".m4b", "com.apple.protected-mpeg-4-audio"  },
                {  ".au", "public.ulaw-audio"  },
                {  ".ulw", "public.ulaw-audio"  },
                {  ".snd", "public.ulaw-audio"  },
                {  ".aifc", "public.aifc-audio"  },
                {  ".aiff", "public.aifc-audio"  },
                {  ".aif", "public.aifc-audio"  },
                {  ".caf", "com.apple.coreaudio-format"  },
                {  ".zip", "com.pkware.zip-archive"  },
                {  ".rtfd",  "com.apple.rtfd" },
                {  ".pdf", "com.adobe.pdf"  },
                {  ".gif", "com.compuserve.gif"  },
                {  ".bmp", "com.microsoft.bmp"  },
                {  ".ico", "com.microsoft.ico"  },	
                {  ".doc", "com.microsoft.word.doc"  },
                {  ".docx", "org.openxmlformats.wordprocessingml.document"  },
                {  ".xls", "com.microsoft.excel.xls"  },
                {  ".ppt", "com.microsoft.powerpoint.ppt"  },
                {  ".wav", "com.microsoft.waveform-audio"  },
                {  ".wave", "com.microsoft.waveform-audio"  },
                {  ".asf", "com.microsoft.advanced-systems-format"  },
                {  ".wm", "com.microsoft.windows-media-wm"  },
                {  ".wmv", "com.microsoft.windows-media-wmv"  },
                {  ".wmp", "com.microsoft.windows-media-wmp"  },
                {  ".wma", "com.microsoft.windows-media-wma"  },
            };

            // The pairs are copied to a list first, because adding to a Dictionary while
            // enumerating it throws InvalidOperationException.
            var pairs = mappings.ToList();

            foreach (var pair in pairs)
            {
                // Several extensions share a type, so only the first one enumerated for each type
                // is stored in reverse. For example, public.html maps back to one of .html or
                // .htm. The ContainsKey check stops Add from throwing on the second.
                if (!mappings.ContainsKey(pair.Value))
                {
                    mappings.Add(pair.Value, pair.Key);
                }
            }

            return mappings;
        }

        public static string GetExtensionType(string extension)
        {
            if (extension == null)
            {
                // Null is rejected. An empty string becomes "." below and so returns the default
                // type.
                throw new ArgumentNullException(nameof(extension));
            }

            if (!extension.StartsWith(_dot))
            {
                // A bare extension gets the dot prefix: "PDF" becomes ".PDF" and yields
                // com.adobe.pdf, while "xyz" becomes ".xyz" and yields public.content.
                extension = string.Format("{0}{1}", _dot, extension);
            }

            string result;
            if (!_mappings.Value.TryGetValue(extension, out result))
            {
                return DefaultExtensionType;
            }

            return result;
        }
    }
}
