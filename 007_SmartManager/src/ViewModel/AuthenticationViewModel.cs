/*
 * Gives the application its own authentication view model type, with no members beyond the common
 * base.
 */
namespace SmartManager.ViewModel
{
    /// <summary>
    /// Модель представления авторизации
    /// </summary>
    public class AuthenticationViewModel : Common.CoreStandard.ViewModel.AuthenticationViewModel
    {
        public AuthenticationViewModel()
        {
        }
    }
}
