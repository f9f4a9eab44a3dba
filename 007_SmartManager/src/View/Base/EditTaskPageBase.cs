/*
 * Base page for editing a task; subclasses call RaiseTaskExecutedEvent to raise TaskExecuted, with
 * the page's view model as sender and empty event args.
 */
using System;
using Common.CoreStandard.ViewModel;
using SmartManager.ViewModel;
namespace SmartManager.View.Base
{
    public class EditTaskPageBase : BaseContentPage<EditTaskViewModel>
    {
        public event EventHandler<System.EventArgs> TaskExecuted;

        protected void RaiseTaskExecutedEvent()
        {
            TaskExecuted?.Invoke(ViewModel, System.EventArgs.Empty);
        }
    }
}
