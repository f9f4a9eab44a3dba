/*
 * Event arguments that carry an add-task view model; the parameterless constructor leaves it null
 * until the property is set.
 */
using System;
using SmartManager.ViewModel;

namespace SmartManager.View
{
    public class TaskEventArgs : EventArgs
    {
        public AddTaskViewModel ViewModel { get; set; }

        public TaskEventArgs()
        {
        }

        public TaskEventArgs(AddTaskViewModel viewModel)
        {
            ViewModel = viewModel;
        }
    }
}
