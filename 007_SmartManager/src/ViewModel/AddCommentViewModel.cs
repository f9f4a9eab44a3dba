/*
 * View model for a comment entry: it carries the comment text, an IsInited flag that starts as
 * true, and an add command passed in by the creator, which it only exposes.
 */
using System.Windows.Input;

namespace SmartManager.ViewModel
{
    public class AddCommentViewModel : DetailViewModel
    {
        private string _comment;
        private bool _isInited = true;

        public AddCommentViewModel(ICommand addCommentCommand)
        {
            AddCommentCommand = addCommentCommand;
        }

        public bool IsInited
        {
            get => _isInited;
            set => SetPropertyChanged(ref _isInited, value);
        }

        public string Comment
        {
            get => _comment;
            set => SetPropertyChanged(ref _comment, value);
        }

        public ICommand AddCommentCommand { get; }
    }
}
