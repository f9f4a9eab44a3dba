/*
 * Distinguishes two list kinds: Processes and Items.
 */
namespace WmsStandard.Helpers
{
    public enum PageListType
    {
        Processes,
        Items
    }
}
