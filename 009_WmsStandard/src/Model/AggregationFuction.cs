/*
 * Enumerates six aggregation options, from Maximum through None.
 */
namespace WmsStandard.Model
{
    public enum AggregationFuction
    {
        Maximum,
        Minimum,
        Average,
        Summ,
        Number,
        None
    }
}
