/*
 * Selects card templates for the task kanban board. Plain tasks, with no Arso and a CaseId of zero
 * or below, use the task template. Tasks tied to a document or case use a source template chosen
 * once in the constructor from Settings.CurrentCardsTemplate. Null items get null, and items that
 * are not DocumentViewModel get the plain task template. It follows the same rule as
 * TaskTemplateSelector but uses the kanban template views instead of list cells.
 */
using Xamarin.Forms;

using SmartManager.ViewModel;
using SmartManager.View.Cell.Task;
using SmartManager.Helpers;

namespace SmartManager.Tools
{
    public class TaskKanbanTemplateSelector : DataTemplateSelector
    {
		private readonly DataTemplate _taskDataTemplate;
		private readonly DataTemplate _sourceTaskDataTemplate;

		public TaskKanbanTemplateSelector()
		{
            _taskDataTemplate = new DataTemplate(typeof(TaskViewTemplate));
			switch (Settings.CurrentCardsTemplate)
			{
				case Settings.CardsTemplate.Source:
                    _sourceTaskDataTemplate = new DataTemplate(typeof(SourceOrientedTaskViewTemplate));
					break;
				case Settings.CardsTemplate.Task:
                    _sourceTaskDataTemplate = new DataTemplate(typeof(SourceTaskViewTemplate));
					break;
				case Settings.CardsTemplate.Compact:
                    _sourceTaskDataTemplate = new DataTemplate(typeof(SourceTaskCompactViewTemplate));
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
