/*
 * A Xamarin.Forms entry that also holds a selected item, a control name and a default value;
 * SetTextWithoutSuggestions only assigns Text.
 */
using Xamarin.Forms;

namespace WmsStandard.Controls
{
    public class ContextHelpEntry : Entry
    {
        public object SelectedItem { get; set; }
        public string ControlName { get; set; }
        public object DefaultValue { get; set; }

        public void SetTextWithoutSuggestions(string text)
        {
            Text = text;
        }
    }
}
