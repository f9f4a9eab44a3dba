/*
 * Declares an empty interface in the view model namespace, with no members.
 */
namespace WmsStandard.ViewModel
{
    public interface IItem
    {
    }
}
