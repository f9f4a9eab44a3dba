/*
 * Shows a titled list of task document originals and opens the selected attachment. Opened PDF
 * viewer pages arrive by message and are pushed onto this page's navigation stack.
 */
using Common.CoreStandard;
using System;
using System.Collections;
using WmsStandard.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WmsStandard.View
{
  public partial class TaskDocumentationPage : TaskDocumentationPageXaml
  {
    public TaskDocumentationPage(IList originals, string title)
    {
      this.ViewModel.Title = title;
      this.InitializeComponent();
      this.ViewModel.Originals.Reset(originals);
      // Unsubscribing first keeps one "OpenPdfFile" handler for ApplicationBase.Current, so a
      // newer page replaces an older page's handler.
      MessagingCenter.Unsubscribe<Common.CoreStandard.View.PdfViewerPage>((object) ApplicationBase.Current, "OpenPdfFile");
      MessagingCenter.Subscribe<Common.CoreStandard.View.PdfViewerPage>((object) ApplicationBase.Current, "OpenPdfFile", (Action<Common.CoreStandard.View.PdfViewerPage>) (pdfPage => this.Navigation.PushAsync((Page) pdfPage)), (Common.CoreStandard.View.PdfViewerPage) null);
    }

    private void onOriginalSelected(object sender, SelectedItemChangedEventArgs selectedItemChangedEventArgs)
    {
      // Clearing the selection lets the same item be tapped again; the resulting null selection is
      // not an AttachmentViewModel, so nothing executes.
      Originals.SelectedItem = (object) null;
      (!(selectedItemChangedEventArgs.SelectedItem is AttachmentViewModel) ? (AttachmentViewModel) null : selectedItemChangedEventArgs.SelectedItem as AttachmentViewModel)?.OpenCommand.Execute((object) null);
    }
  }
}
