using Common.CoreStandard.ViewModel;
using SmartManager.Model;

namespace SmartManager.ViewModel
{
    /// <summary>
    /// The form.io form that the task approval page shows.
    /// </summary>
    public class FormioTaskApproveViewModel : BaseViewModel
    {
        public FormInitializationResult FormInitializationResult { get; set; }
    }
}
