/*
 * HtmlView subclass that records the grid column and row it sits in.
 */
using Common.CoreStandard.Controls;

namespace WmsStandard.Controls
{
    public class ExtendedHtmlView : HtmlView
    {
        public int ColumnIndex { get; set; }
        public int RowIndex { get; set; }
    }
}
