/*
 * Builds list cells whose content is chosen per item. Template creates an empty non-selectable
 * cell; when the cell gets its binding context, Selector picks a DataTemplate for that item, and
 * the view and context actions of that template's ViewCell are moved into the cell.
 */
using System;
using Xamarin.Forms;

namespace Belralio
{
    public class DataTemplateSelector
    {
        public Func<object, DataTemplate> Selector { get; set; }

        public DataTemplate Template => new DataTemplate(getHookedCell);

        Cell getHookedCell()
        {
            var cell = new Common.CoreStandard.Controls.NonSelectableViewCell();
            cell.BindingContextChanged += OnBindingContextChanged;
            return cell;

        }

        internal void OnBindingContextChanged(object sender, EventArgs e)
        {
            var viewCell = (ViewCell)sender;

            // Selector must return a template whose content is a ViewCell; on every binding change
            // the View is replaced, while context actions are appended to those already present.
            var template = Selector((viewCell).BindingContext).CreateContent() as ViewCell;

            viewCell.View = template.View;

            foreach (var item in template.ContextActions)
            {
                viewCell.ContextActions.Add(item);
            }
        }
    }
}
