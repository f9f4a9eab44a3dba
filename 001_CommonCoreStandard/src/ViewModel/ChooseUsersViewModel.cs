/*
 * Two view models filter a list of selectable users by search text and keep a separate collection
 * for selected entries. In each class, FilterUsers runs filterUsers on a worker task, and the
 * continuation writes the matches into FilteredUsers on the caller's synchronization context. Each
 * new call schedules cancellation of the search before it through the shared _lastCancelSource
 * field. The two classes differ only in how selection is typed: ChooseUsersViewModel keeps plain
 * objects and ChooseUsersViewModelModified keeps UserSelectableViewModel items. Neither class
 * fills its selection collection itself.
 */
namespace Common.CoreStandard.ViewModel
{
	using System;
	using System.Collections.ObjectModel;
	using System.Threading;
	using System.Threading.Tasks;

	using Common.CoreStandard.Tools;

	/// <summary>
	/// Choose users view model.
	/// </summary>
	public class ChooseUsersViewModel : BaseViewModel
	{
		private string _placeholder;
		/// <summary>
		/// Starts as an empty collection, so filtering before any assignment yields an empty result
		/// rather than a fault.
		/// </summary>
		private ObservableCollectionFast<UserSelectableViewModel> _allUsers = new ObservableCollectionFast<UserSelectableViewModel>();
		private ObservableCollectionFast<UserSelectableViewModel> _filteredUsers = new ObservableCollectionFast<UserSelectableViewModel>();
		/// <summary>
		/// Typed as object, so anything can be put in it; neither class reads or changes its
		/// contents.
		/// </summary>
		private ObservableCollection<object> _selectedObjects = new ObservableCollection<object>();
		private CancellationTokenSource _lastCancelSource;

		#region Properties

		public string Placeholder
		{
			get
			{
				return _placeholder;
			}
			set
			{
				SetPropertyChanged(ref _placeholder, value);
			}
		}

		public ObservableCollectionFast<UserSelectableViewModel> AllUsers
		{
			get
			{
				return _allUsers;
			}
			set
			{
				SetPropertyChanged(ref _allUsers, value);
			}
		}

		public ObservableCollectionFast<UserSelectableViewModel> FilteredUsers
		{
			get
			{
				return _filteredUsers;
			}
			set
			{
				SetPropertyChanged(ref _filteredUsers, value);
			}
		}

		public ObservableCollection<object> SelectedObjects
		{
			get
			{
				return _selectedObjects;
			}
			set
			{
				SetPropertyChanged(ref _selectedObjects, value);
			}
		}

		#endregion

		#region Methods

		public async void FilterUsers(string text = "")
		{
			// Cancellation is deferred by 200 ms rather than immediate. A search that finishes
			// sooner still resets FilteredUsers before this call's result arrives.
			_lastCancelSource?.CancelAfter(200);

			_lastCancelSource = new CancellationTokenSource();
			var token = _lastCancelSource.Token;
			try
			{
				// filterUsers does not check the token, so once started it runs to the end. The
				// token only stops a search that has not started yet, or skips the continuation.
				await Task.Factory.StartNew(() => 
				{
					return filterUsers(text, this.AllUsers);
				}, token).ContinueWith(t => 
				{
					// A cancelled continuation makes the await throw TaskCanceledException, which
					// the catch swallows. A faulted filter returns here and leaves the list as it
					// was.
					if (t.IsFaulted || t.IsCanceled)
						return;

					// Contents go into the existing FilteredUsers instance instead of through the
					// setter, so views bound to that instance stay attached.
					this.FilteredUsers.Reset(t.Result);
				}, token, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
			}
			catch (TaskCanceledException)
			{
				//To do nothing
			}
		}

		/// <summary>
		/// Returns a new collection each time and does not change allUsers. For the text "ma",
		/// "Mark" and "EMMA" match under the current culture, while an item whose Name is null
		/// never matches.
		/// </summary>
		private ObservableCollectionFast<UserSelectableViewModel> filterUsers(string searchText, ObservableCollectionFast<UserSelectableViewModel> allUsers)
		{
			if (searchText == null)
			{
				searchText = string.Empty;
			}
			var result = new ObservableCollectionFast<UserSelectableViewModel>();
			if (!string.IsNullOrEmpty(searchText))
			{
				foreach (var user in allUsers)
					if (user.Name != null && user.Name.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) != -1)
						result.Add(user);
			}
			else
				result.AddRangeTop(allUsers, false);

			return new ObservableCollectionFast<UserSelectableViewModel>(result);
		}

		#endregion
	}

	/// <summary>
	/// Same filtering flow as ChooseUsersViewModel, but the selection is held as strongly typed
	/// UserSelectableViewModel items.
	/// </summary>
	public class ChooseUsersViewModelModified : BaseViewModel
	{
		private string _placeholder;
		private ObservableCollectionFast<UserSelectableViewModel> _allUsers = new ObservableCollectionFast<UserSelectableViewModel>();
		private ObservableCollectionFast<UserSelectableViewModel> _filteredUsers = new ObservableCollectionFast<UserSelectableViewModel>();
		/// <summary>
		/// Starts empty and is only stored and exposed here; filtering never touches it.
		/// </summary>
		private ObservableCollection<UserSelectableViewModel> _selectedUsers = new ObservableCollection<UserSelectableViewModel>();
		private CancellationTokenSource _lastCancelSource;

		#region Properties

		public string Placeholder
		{
			get
			{
				return _placeholder;
			}
			set
			{
				SetPropertyChanged(ref _placeholder, value);
			}
		}

		public ObservableCollectionFast<UserSelectableViewModel> AllUsers
		{
			get
			{
				return _allUsers;
			}
			set
			{
				SetPropertyChanged(ref _allUsers, value);
			}
		}

		public ObservableCollectionFast<UserSelectableViewModel> FilteredUsers
		{
			get
			{
				return _filteredUsers;
			}
			set
			{
				SetPropertyChanged(ref _filteredUsers, value);
			}
		}

		public ObservableCollection<UserSelectableViewModel> SelectedUsers
		{
			get
			{
				return _selectedUsers;
			}
			set
			{
				SetPropertyChanged(ref _selectedUsers, value);
			}
		}

		#endregion

		#region Methods

		public async void FilterUsers(string text = "")
		{
			// A search that was cancelled earlier gets a new deferred cancel here, which has no
			// further effect.
			_lastCancelSource?.CancelAfter(200);

			_lastCancelSource = new CancellationTokenSource();
			var token = _lastCancelSource.Token;
			try
			{
				await Task.Factory.StartNew(() =>
				{
					return filterUsers(text, this.AllUsers);
				}, token).ContinueWith(t =>
				{
					// Faults in filterUsers are ignored here, so a failed search shows no error
					// and keeps the previous matches.
					if (t.IsFaulted || t.IsCanceled)
						return;

					this.FilteredUsers.Reset(t.Result);
				}, token, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
			}
			catch (TaskCanceledException)
			{
				//To do nothing
			}
		}

		/// <summary>
		/// An empty or null search copies all items through AddRangeTop. A non-empty search keeps
		/// only name matches, in their order within allUsers.
		/// </summary>
		private ObservableCollectionFast<UserSelectableViewModel> filterUsers(string searchText, ObservableCollectionFast<UserSelectableViewModel> allUsers)
		{
			if (searchText == null)
			{
				searchText = string.Empty;
			}
			var result = new ObservableCollectionFast<UserSelectableViewModel>();
			if (!string.IsNullOrEmpty(searchText))
			{
				foreach (var user in allUsers)
					if (user.Name != null && user.Name.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) != -1)
						result.Add(user);
			}
			else
				result.AddRangeTop(allUsers, false);

			return new ObservableCollectionFast<UserSelectableViewModel>(result);
		}

		#endregion
	}
}
