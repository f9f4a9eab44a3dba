/*
 * Shows a downloaded label file in the Print view and lets the user print it or go back to the
 * next label. The constructor stores the file name and callback, then wires the print command and
 * the back toolbar button. OnLoaded then downloads the file into the temp folder, which sets
 * FilePath and so Print.Uri, and records the path in Settings.TemporaryFiles.
 */
using System;
using Common.CoreStandard;
using Common.CoreStandard.Controls;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.Tools;
using Common.CoreStandard.ViewModel;
using WmsStandard.Resources;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace WmsStandard.View
{
	[Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class LocalPrintPage : LocalPrintPageXaml
	{
		string _filePath;
		private readonly string _fileName;

		private Action _printNextLabel;

		public string FilePath
		{
			get => _filePath;
			set
			{
				// Setting the path also points the Print view at it, so the print command and the
				// display use the same file.
				Print.Uri = value;
				_filePath = value;
			}
		}
		public LocalPrintPage(string fileName, Action printNextLabel)
		{
			_fileName = fileName;
			_printNextLabel = printNextLabel;
			init();
		}

		void init()
		{
			InitializeComponent();

			PrintButton.Command = new Command(() => 
			{
				Device.BeginInvokeOnMainThread(() => 
				{
					DependencyService.Get<IWebViewPrintService>().Print(Print, FilePath);
				});
			});

			var backButton = new ToolbarItem()
			{
				Text = WmsResources.Back,
				Order = ToolbarItemOrder.Primary,
				IconImageSource = "accept_white.png",
			};

			backButton.Clicked += (sender, args) => 
			{
				// The callback runs after the pop on every back click, whether or not a file was
				// downloaded or printed.
				Navigation.SmartPop(true);
				_printNextLabel.Invoke();
			};

			ToolbarItems.Add(backButton);

		}

		protected override async void OnLoaded()
		{
			base.OnLoaded();
			if(string.IsNullOrWhiteSpace(_fileName))
			{
				ApplicationBase.Current.ShowToast(WmsResources.LabelFormIsNotSet, Acr.UserDialogs.ToastPosition.Bottom);
				return;
			}

			var path = await DependencyService.Get<IFileSystemHelper>().GetTempFolderPath();

			FilePath = await FileDownloader.DownloadFile(
				path,
				_fileName,
				_fileName.GetFileUrl(),
				false,
				false,
				null,
				false);

			// A null result leaves nothing to add to the temporary-file list.
			if (FilePath == null)
			{
				return;
			}
			var tempFiles = Settings.TemporaryFiles;
			tempFiles.Add(FilePath);
			Settings.TemporaryFiles = tempFiles;
		}
	}

	public class LocalPrintPageXaml : BaseContentPage<ViewModel.LocalPrintViewModel>
	{
		public LocalPrintPageXaml() { }
	}
}
