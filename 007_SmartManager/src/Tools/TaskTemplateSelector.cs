/*
 * Selects list cells for tasks by the same rule as the kanban selector. A DocumentViewModel
 * without Arso and with CaseId at or below zero is a plain task. Anything tied to a source uses
 * the cell picked once from Settings.CurrentCardsTemplate.
 */
using Xamarin.Forms;

using SmartManager.ViewModel;
using SmartManager.View.Cell.Task;
using SmartManager.Helpers;

namespace SmartManager.Tools
{
	public class TaskTemplateSelector : DataTemplateSelector
    {
		private readonly DataTemplate _taskDataTemplate;
		private readonly DataTemplate _sourceTaskDataTemplate;

		public TaskTemplateSelector()
		{
			_taskDataTemplate = new DataTemplate(typeof(TaskViewCell));
			// The setting is read only here, so a new card style needs a new selector. The default
			// branch leaves the source template null.
			switch (Settings.CurrentCardsTemplate)
			{
				default:
                    break;
				case Settings.CardsTemplate.Source:
					_sourceTaskDataTemplate = new DataTemplate(typeof(SourceOrientedTaskViewCell));
					break;
				case Settings.CardsTemplate.Task:
					_sourceTaskDataTemplate = new DataTemplate(typeof(SourceTaskViewCell));
					break;
				case Settings.CardsTemplate.Compact:
					_sourceTaskDataTemplate = new DataTemplate(typeof(SourceTaskCompactViewCell));
					break;
			}
		}

		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			if (item == null)
			{
				return null;
			}
			var taskItem = item as DocumentViewModel;
			if (taskItem != null)
			{
				// Example: an empty Arso with CaseId 0 gives the task cell, while CaseId 5 or any
				// non-empty Arso gives the source cell.
				if (string.IsNullOrEmpty(taskItem.Arso) && taskItem.CaseId <= 0)
				{
					return _taskDataTemplate;
				}
				else
				{
					return _sourceTaskDataTemplate;
				}
			}
			return _taskDataTemplate;
		}
	}
}
