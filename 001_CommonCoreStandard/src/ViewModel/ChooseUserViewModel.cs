/*
 * Filters a user list by search text on a worker task and puts the matches into FilteredUsers.
 * FilterUsers starts each search and shares one CancellationTokenSource field with later calls;
 * filterUsers builds the match list. AllUsers starts null here, so a non-empty search before it is
 * assigned faults and leaves FilteredUsers unchanged.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Model;
using Common.CoreStandard.Tools;
using System.Threading;

namespace Common.CoreStandard.ViewModel
{
	public class ChooseUserViewModel : BaseViewModel
	{
		private string _placeholder;
		private ObservableCollectionFast<User> _allUsers;
		private ObservableCollectionFast<User> _filteredUsers = new ObservableCollectionFast<User>();
		private CancellationTokenSource _lastCancelSource;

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

		public ObservableCollectionFast<User> AllUsers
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

		public ObservableCollectionFast<User> FilteredUsers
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

		public async void FilterUsers(string text = "")
		{
			// The previous search is only cancelled after 200 ms, so its result can still be shown
			// if it finishes inside that window.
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
					// The continuation runs on the captured synchronization context, so the caller
					// must be on a thread that has one, such as the UI thread.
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
		/// Null or empty text keeps every user; otherwise a user is kept when Name contains the
		/// text, ignoring case under the current culture. For example, "an" keeps "Ann" and
		/// "Joanna", and users with a null Name are dropped.
		/// </summary>
		private ObservableCollectionFast<User> filterUsers(string searchText, ObservableCollectionFast<User> allUsers)
		{
			if (searchText == null)
			{
				searchText = string.Empty;
			}
			var result = new ObservableCollectionFast<User>();
			if (!string.IsNullOrEmpty(searchText))
			{
				foreach (var user in allUsers)
					if (user.Name != null && user.Name.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) != -1)
						result.Add(user);
			}
			else
				result.AddRangeTop(allUsers, false);

			return new ObservableCollectionFast<User>(result);
		}
	}
}
