// Stand-in for Syncfusion SfPdfViewer (Syncfusion.Core.XForms): keeps a copy of the loaded document.
using System.IO;
using Xamarin.Forms;

namespace Syncfusion.SfPdfViewer.XForms
{
	public class ToolbarSettings
	{
		public bool Enabled { get; set; } = true;
	}

	public class SfPdfViewer : View
	{
		public ToolbarSettings Toolbar { get; } = new ToolbarSettings();

		/// <summary>The loaded document, copied because callers dispose their stream once LoadDocument returns; null when unloaded.</summary>
		public Stream InputFileStream { get; private set; }

		public void LoadDocument(Stream stream)
		{
			var copy = new MemoryStream();
			stream.CopyTo(copy);
			copy.Position = 0;
			InputFileStream = copy;
		}

		public void Unload() => InputFileStream = null;
	}
}
