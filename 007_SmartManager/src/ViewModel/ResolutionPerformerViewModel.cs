using Common.CoreStandard.ViewModel;

namespace SmartManager.ViewModel
{
    /// <summary>
    /// One performer of a resolution: the user who gets a task of their own.
    /// </summary>
    public class ResolutionPerformerViewModel : BaseViewModel
    {
        public string Id { get; set; }

        public bool NeedApprove { get; set; }

        public bool IsResponsible { get; set; }
    }
}
