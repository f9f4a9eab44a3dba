/*
 * A Xamarin.Forms content page typed to NewAutoCompleteViewModel, adding nothing to
 * BaseContentPage beyond its two constructors.
 */
using Common.CoreStandard.ViewModel;
using Wms.ViewModel;
using Xamarin.Forms;

namespace WmsStandard.View
{
    public class NewAutoCompletePageXaml : BaseContentPage<NewAutoCompleteViewModel>
    {
        public NewAutoCompletePageXaml()
        {
        }

        /// <summary>
        /// Hands the supplied view model to the base constructor.
        /// </summary>
        public NewAutoCompletePageXaml(NewAutoCompleteViewModel viewModel) : base(viewModel)
        {
        }

    }
}
