/*
 * Picks the chat-style cell for a comment in a Xamarin.Forms list: comments with IsMy false get
 * the incoming cell, and the user's own comments get the outgoing cell. Both templates are built
 * once in the constructor and reused for every item. Anything that is not a CommentViewModel gets
 * null.
 */
using Xamarin.Forms;

using SmartManager.ViewModel;
using SmartManager.View.Cell;

namespace SmartManager.Tools
{
    public class CommentTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate _commentInDataTemplate;
        private readonly DataTemplate _commentOutDataTemplate;

        public CommentTemplateSelector()
        {
            _commentInDataTemplate = new DataTemplate(typeof(CommentIncomingViewCell));
            _commentOutDataTemplate = new DataTemplate(typeof(CommentOutgoingViewCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var taskItem = item as CommentViewModel;
            if (taskItem != null)
            {
                if (!taskItem.IsMy)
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
