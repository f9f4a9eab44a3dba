/*
 * Declares a page typed to AdditionalInfoPageViewModel through BaseContentPage, adding no behavior
 * of its own.
 */
using SmartManager.ViewModel;
using Common.CoreStandard.ViewModel;

namespace SmartManager.View
{
    public class AdditionalInfoPageXaml : BaseContentPage<AdditionalInfoPageViewModel>
    {
        public AdditionalInfoPageXaml()
        {
        }
    }
}
