/*
 * Multi-line editor used as a form field. It maps FieldText and FieldPlaceholder straight onto
 * Text and Placeholder for IExtendedCustomField and keeps field metadata. The constructor
 * subscribes to TextChanged so that a trailing line break removes itself and ends editing.
 */
using System;
using Xamarin.Forms;

namespace WmsStandard.Model
{
    public class CustomEditor : Editor, IExtendedCustomField
    {
        public string Name { get; set; }
        public bool IsRequired { get; set; }
        public DataType Type { get; set; }
        public int Length { get; set; }
        public int Precision { get; set; }
        public object DefaultValue { get; set; }

        public string FieldText
        {
            get => Text;
            set => Text = value;
        }

        public string FieldPlaceholder
        {
            get => Placeholder;
            set => Placeholder = value;
        }

        public CustomEditor()
        {
            TextChanged += CustomEditorTextChanged;
        }

        private void CustomEditorTextChanged(object sender, TextChangedEventArgs e)
        {
            string lastCharacter = string.Empty;
            // Only texts of two or more characters are checked. A lone newline typed into an empty
            // editor therefore stays in place and does not unfocus.
            if (!string.IsNullOrEmpty(e.NewTextValue) && e.NewTextValue.Length > 1)
            {
                lastCharacter = e.NewTextValue.Substring(e.NewTextValue.Length - 1, 1); 
            }
            if (lastCharacter == "\n" || lastCharacter == "\r")
            {
                if (e.NewTextValue.Length > 1)
                {
                    // Setting Text raises TextChanged again. For example, "A12\n" becomes "A12",
                    // and that second pass finds no line break and stops. "A\n\n" is trimmed
                    // twice.
                    Text = e.NewTextValue.Substring(0, e.NewTextValue.Length - 1); 
                }
                Unfocus();
            }
        }
    }
}
