/*
 * Declares an empty marker interface for edit pages, with no members.
 */
namespace WmsStandard.View
{
    public interface IBaseEditPage
    {
    }
}
