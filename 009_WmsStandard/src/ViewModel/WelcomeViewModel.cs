/*
 * Specialises the shared welcome page model with this app's localized title and two greeting
 * lines.
 */
namespace WmsStandard.ViewModel
{
    using WmsStandard.Resources;
    
    /// <summary>
    /// Представляет собой класс модели страницы приветствия
    /// </summary>
    public class WelcomeViewModel : Common.CoreStandard.ViewModel.WelcomeViewModel
    {
        #region Constructors

        /// <summary>
        /// The base constructor runs first, so these assignments replace any title or label text it
        /// set.
        /// </summary>
        public WelcomeViewModel() : base()
        {
            Title = WmsResources.Welcome;
            FirstLabelText = WmsResources.FirstGreetingLine;
            SecondLabelText = WmsResources.SecondGreetingLine;
        }

        #endregion
    }
}
