/*
 * Pairs a SignType value with its display name and raises change notifications for both, so a list
 * of these can be bound to a picker that shows the names and yields the chosen type.
 */
namespace Common.CoreStandard.ViewModel
{
    public class SignTypeViewModel : BaseViewModel
    {
        private SignType _signType;
        public SignType SignType
        {
            get
            {
                return _signType;
            }
            set
            {
                SetPropertyChanged(ref _signType, value);
            }
        }

        private string _signTypeName;
        public string SignTypeName
        {
            get
            {
                return _signTypeName;
            }
            set
            {
                SetPropertyChanged(ref _signTypeName, value);
            }
        }
    }
}
