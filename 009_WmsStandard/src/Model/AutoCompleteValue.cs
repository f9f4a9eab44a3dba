/*
 * One autocomplete candidate with its code, name and barcode.
 */
namespace WmsStandard.Model
{
    public class AutoCompleteValue
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Barcode { get; set; }
    }
}
