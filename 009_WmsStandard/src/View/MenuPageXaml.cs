/*
 * Defines a page typed to MenuViewModel through BaseContentPage, with only an empty constructor.
 */
using WmsStandard.ViewModel;
using Common.CoreStandard.ViewModel;
using Xamarin.Forms;

namespace WmsStandard.View
{
    public class MenuPageXaml : BaseContentPage<MenuViewModel>
    {    
        public MenuPageXaml()
        {
        }
    }
}
