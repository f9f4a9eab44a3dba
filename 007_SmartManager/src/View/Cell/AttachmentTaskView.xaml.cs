/*
 * Code-behind for a view whose content is defined in compiled XAML; its constructor only loads
 * that markup.
 */
using Common.CoreStandard.Controls;
using Common.CoreStandard.Converters;
using SmartManager.Converters;
using SmartManager.Model;
using Syncfusion.SfPicker.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartManager.View.Cell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttachmentTaskView : ContentView
    {
        public AttachmentTaskView()
        {
			// Builds the markup's child elements, which stay unset until this runs.
			InitializeComponent();
        }
    }
}
