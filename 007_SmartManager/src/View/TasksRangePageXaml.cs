/*
 * Declares a page typed to TasksRangePageViewModel that adds no members of its own, so its
 * behaviour comes from BaseContentPage.
 */
using Xamarin.Forms;
using Common.CoreStandard.ViewModel;
using Syncfusion.SfKanban.XForms;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using SmartManager.ViewModel;
using Plugin.SimpleLogger;
using Newtonsoft.Json;
using System.Dynamic;

namespace SmartManager.View
{
#pragma warning disable XAOB001 // Разметка вью (xaml) имеет собственную модель данных (BindingContext)
    public class TasksRangePageXaml: BaseContentPage<TasksRangePageViewModel>
    {
        /// <summary>
        /// Passes the given view model unchanged to the base constructor and does no other setup.
        /// </summary>
        public TasksRangePageXaml(TasksRangePageViewModel viewModel) : base(viewModel)
        {
        }
    }
#pragma warning restore XAOB001 // Разметка вью (xaml) имеет собственную модель данных (BindingContext)

}
