/*
 * Chooses cells for a detail list that mixes subtasks, subtask groups and comments. The subtask
 * cell is fixed at construction from Settings.CurrentSubtasksTemplate, so a changed setting only
 * takes effect in a selector created afterwards. The other three templates never change. Items are
 * matched by type in the order below, and null or unmatched items get null.
 */
using Xamarin.Forms;

using SmartManager.ViewModel;
using SmartManager.View.Cell.Task;
using SmartManager.View.Cell;
using SmartManager.Helpers;

namespace SmartManager.Tools
{
    public class DetailTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate _subtaskDataTemplate;
        private readonly DataTemplate _subtaskGroupDataTemplate;
        private readonly DataTemplate _commentInDataTemplate;
        private readonly DataTemplate _commentOutDataTemplate;

        public DetailTemplateSelector()
        {
            switch (Settings.CurrentSubtasksTemplate)
            {
                case Settings.SubtasksTemplate.Complex:
                    _subtaskDataTemplate = new DataTemplate(typeof(SubtaskComplexViewCell));
                    break;
                case Settings.SubtasksTemplate.Compact:
                    _subtaskDataTemplate = new DataTemplate(typeof(SubtaskViewCell));
                    break;
            }
            _subtaskGroupDataTemplate = new DataTemplate(typeof(SubtaskGroupViewCell));
            _commentInDataTemplate = new DataTemplate(typeof(CommentIncomingViewCell));
            _commentOutDataTemplate = new DataTemplate(typeof(CommentOutgoingViewCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item == null)
            {
                return null;
            }
            if (item is SubtaskViewModel)
            {
                return _subtaskDataTemplate;
            }
            if (item is SubtaskGroupViewModel)
            {
                return _subtaskGroupDataTemplate;
            }
            if (item is CommentViewModel)
            {
                // Comments split on IsMy exactly as in CommentTemplateSelector: other people's
                // comments use the incoming cell, and the user's own comments use the outgoing
                // one.
                if (!((CommentViewModel)item).IsMy)
                {
                    return _commentInDataTemplate;
                }
                else
                {
                    return _commentOutDataTemplate;
                }
            }
            return null;
        }
    }
}
