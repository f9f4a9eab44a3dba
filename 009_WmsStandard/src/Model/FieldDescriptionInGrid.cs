/*
 * One description text together with the grid column and row it occupies.
 */
namespace WmsStandard.Model
{
    public class FieldDescriptionInGrid
    {
        public string Text { get; set; }
        public int ColumnIndex { get; set; }
        public int RowIndex { get; set; }
    }
}
