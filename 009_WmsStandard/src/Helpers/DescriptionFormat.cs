/*
 * Enumerates two description layouts, Sequential and Grid.
 */
namespace WmsStandard.Helpers
{
    public enum DescriptionFormat
    {
        Sequential,
        Grid
    }
}
