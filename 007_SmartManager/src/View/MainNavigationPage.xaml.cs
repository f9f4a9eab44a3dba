using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartManager.View
{
    /// <summary>
    /// Основная навигация приложения
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainNavigationPage : MasterDetailPage
    {
        /// <summary>
        /// Инициализация
        /// </summary>
        public MainNavigationPage()
        {
            // Builds the menu as master and a navigation stack starting at the documents list.
            InitializeComponent();
        }
    }
}
