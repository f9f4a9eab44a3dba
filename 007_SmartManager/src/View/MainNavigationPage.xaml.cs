using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartManager.View
{
    /// <summary>
    /// Основная навигация приложения
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainNavigationPage : Belralio.View.NavigationPageBase
    {
        /// <summary>
        /// Инициализация
        /// </summary>
        public MainNavigationPage()
        {
            // Builds the menu as master and a navigation stack starting at the documents list.
            InitializeComponent();
            // Belralio's pages opened from the menu navigate by Belralio's messages, handled here as in Belralio's own
            // shell; a signed-out main page's handlers go first.
            UnsubscribeMessages();
            InitNavigationPage();
        }

        // The menu and the first page are the XAML's; Belralio's shell builds neither.
        public override void SetMasterPage()
        {
        }

        public override void SetDetailPage()
        {
        }

        /// <summary>
        /// The back key as a plain master/detail page takes it: it closes the menu, else goes back on the page shown.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!IsPresented)
                return Detail.SendBackButtonPressed();
            IsPresented = false;
            return true;
        }
    }
}
