/*
 * Gives the side menu two cell shapes: task, case and analytics entries get the sub-item cell, and
 * every other non-null item gets the top-level item cell. Null items get no template.
 */
using Xamarin.Forms;

using SmartManager.ViewModel;
using SmartManager.View.Cell.Menu;

namespace SmartManager.Tools
{
	public class MenuTemplateSelector : DataTemplateSelector
    {
		private readonly DataTemplate _itemTemplate;
        private readonly DataTemplate _subItemTemplate;

        public MenuTemplateSelector()
        {
            _itemTemplate = new DataTemplate(typeof(MenuItemCell));
            _subItemTemplate = new DataTemplate(typeof(MenuSubItemCell));
		}

		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
			if (item == null) 
            {
				return null;
			}
            // A new submenu view model type must be added to this check, or it will render as a
            // top-level item.
            if (item is MenuTaskItemViewModel ||
                item is MenuCaseItemViewModel ||
                item is MenuAnalyticsItemViewModel)
            {
                return _subItemTemplate;
            }
			return _itemTemplate;
		}
	}
}
