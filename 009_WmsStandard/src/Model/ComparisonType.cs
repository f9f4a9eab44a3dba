/*
 * Enumerates comparison kinds, from NoComparison through Between.
 */
namespace WmsStandard.Model
{
    public enum ComparisonType
    {
        NoComparison,
        More,
        Less,
        Equally,
        NotEqual,
        Contains,
        Between
    }
}
