/*
 * Binds a ProcessesViewModel supplied by the caller to a process page via the shared base content
 * page.
 */
using Common.CoreStandard.ViewModel;
using WmsStandard.ViewModel;

namespace WmsStandard.View
{
  public class ProcessPageXaml : BaseContentPage<ProcessesViewModel>
  {
    public ProcessPageXaml(ProcessesViewModel processesViewModel) : base(processesViewModel)
    {
    }
  }
}
