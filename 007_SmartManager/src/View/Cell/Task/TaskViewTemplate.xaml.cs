/*
 * Code-behind for a XAML-defined content view, compiled at build time, whose constructor only
 * loads its markup.
 */
namespace SmartManager.View.Cell.Task {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class TaskViewTemplate : Xamarin.Forms.ContentView {
        public TaskViewTemplate() {
            // Builds the controls declared in the matching XAML, so named elements exist only
            // after this call.
            InitializeComponent();
        }
    }
}
