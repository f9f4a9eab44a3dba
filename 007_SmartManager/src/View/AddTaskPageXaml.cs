/*
 * Fixes the generic base content page to the add-task view model and only passes the view model on
 * to the base constructor.
 */
using Common.CoreStandard.ViewModel;
using SmartManager.Properties;
using SmartManager.ViewModel;
using Syncfusion.DataSource.Extensions;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.TextInputLayout;

namespace SmartManager.View
{
    public class AddTaskPageXaml : BaseContentPage<AddTaskViewModel>
    {
        public AddTaskPageXaml(AddTaskViewModel addTaskViewModel) : base(addTaskViewModel)
        {
        }
    }
}
