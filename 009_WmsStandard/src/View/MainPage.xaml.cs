/*
 * Main page view whose constructor only builds its XAML-declared components.
 */
namespace WmsStandard.View {
    public partial class MainPage : MainPageXaml  {
       
        public MainPage () {
            InitializeComponent ();
        }

    }
}
