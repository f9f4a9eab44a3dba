/*
 * Lets a page expose a HierarchyNavigation that can be read and replaced.
 */
using Xamarin.Forms;

namespace WmsStandard.View
{
    public interface IHierarchyPage
    {
        HierarchyNavigation HierarchyNavigation { set; get; }
    }
}
