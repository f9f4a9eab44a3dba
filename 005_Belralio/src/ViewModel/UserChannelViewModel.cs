/*
 * Bindable view of a user channel for the menu list, in which each property raises change
 * notification. When the view is built from a model, the source model is kept in UserChannel.
 */
using Common.CoreStandard.Helpers;
using Common.CoreStandard.ViewModel;
using Belralio.Model;

namespace Belralio.ViewModel
{
    public class UserChannelViewModel : BaseViewModel
	{
		private string _code;
		private string _name;
		private string _icon;
		private bool _canPost;
		private bool _messaging;
		private bool _active;
		private string _workplaceId;

		public string Code
		{
			get { return _code; }
			set { SetPropertyChanged(ref _code, value); }
		}

		public string Name
		{
			get { return _name; }
			set{ SetPropertyChanged(ref _name, value); }

        }

		public string Icon
		{
			get { return _icon; }
			set{ SetPropertyChanged(ref _icon, value); }
		}

        public string IconUrl
        {
            // Derived from Icon on each read and returns null when no icon is set. Because it is
            // computed rather than stored, a new value shows only when a binding reads it again.
            get { return !string.IsNullOrEmpty(Icon) ? Icon.GetContentFileUrl() : null; }
        }

		public bool CanPost
		{
			get { return _canPost; }
			set{ SetPropertyChanged(ref _canPost, value); }
		}

		public bool Messaging
		{
			get { return _messaging; }
			set{ SetPropertyChanged(ref _messaging, value); }
		}

		public bool Active
		{
			get { return _active; }
			set
			{
				SetPropertyChanged(ref _active, value); 
			}
		}

		public string WorkplaceId
		{
			get { return _workplaceId; }
			set{ SetPropertyChanged(ref _workplaceId, value); }
		}

        public UserChannel UserChannel { get; private set; }

        /// <summary>
        /// Sets only Code and leaves UserChannel null.
        /// </summary>
        public UserChannelViewModel(string code)
		{
			Code = code;
		}

		/// <summary>
		/// Copies each field through the setters; userChannel must not be null.
		/// </summary>
		public UserChannelViewModel(UserChannel userChannel)
		{
            UserChannel = userChannel;
			Code = userChannel.Code;
            Name = userChannel.Name;
			Icon = userChannel.Icon;
			CanPost = userChannel.CanPost;
			Messaging = userChannel.Messaging;
			Active = userChannel.Active;
			WorkplaceId = userChannel.WorkplaceId;
        }
	}
}
