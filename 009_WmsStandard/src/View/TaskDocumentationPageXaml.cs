/*
 * Fixes TaskDetailsViewModel as the base page's view model type for TaskDocumentationPage.
 */
using Common.CoreStandard.ViewModel;
using WmsStandard.ViewModel;

namespace WmsStandard.View
{
  public class TaskDocumentationPageXaml : BaseContentPage<TaskDetailsViewModel>
  {
  }
}
