/*
 * Reuses the shared welcome start page unchanged under this app's namespace.
 */
namespace SmartManager.View.Customizations
{
    class WelcomeStartPage : Common.CoreStandard.View.WelcomeStartPage
    {
    }
}
