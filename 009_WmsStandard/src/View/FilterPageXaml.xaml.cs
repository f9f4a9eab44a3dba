/*
 * Code-behind for the filter page, binding it to a FilterViewModel through the shared base content
 * page.
 */
using Common.CoreStandard.ViewModel;
using WmsStandard.ViewModel;

namespace WmsStandard.View
{
    public class FilterPageXaml : BaseContentPage<FilterViewModel>
    {
        public FilterPageXaml(FilterViewModel filterViewModel) : base(filterViewModel)
        {
        }

        public FilterPageXaml()
        {
        }
    }
}
