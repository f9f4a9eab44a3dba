/*
 * A comparison type code with up to two operand values for filtering.
 */
namespace WmsStandard.Model
{
    public class FilterParams
    {
        public int ComparisonType { get; set; }
        public object FirstValue { get; set; }
        public object SecondValue { get; set; }
    }
}
