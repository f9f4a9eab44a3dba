/*
 * Non-generic content page base bound to MenuViewModel, with an empty constructor.
 */
using Acr.UserDialogs;
using Common.CoreStandard.ViewModel;
using WmsStandard.ViewModel;

namespace WmsStandard.View
{
    public class WhiteMenuPageXaml : BaseContentPage<MenuViewModel>
    {
        public WhiteMenuPageXaml() { }
    }
}
