/*
 * Base for a paged feed whose items are ordered by a key, newest first. Subclasses supply LoadNext
 * for items newer than a key, LoadPrevious for items older than a key, and the key getters.
 * RefreshElements and LoadNext add newer items at the top, LoadPrevious adds older ones at the
 * bottom, and ReReadFeed starts over from an empty list. State becomes NoData when a load leaves
 * the feed empty. Each public load returns at once if IsRefreshing is already set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.CoreStandard.Tools;
using Xamarin.Forms;

namespace Common.CoreStandard.ViewModel
{
	public abstract class FeedViewModelBase<TKey, TElement> : BaseViewModel where TElement : class
	{
		private HubsState _state;

		public HubsState State
		{
			get { return _state; }
			set { SetPropertyChanged(ref _state, value); }
		}

		/// <summary>
		/// Minimum number of seconds between refreshes that CanRefresh allows; subclasses may
		/// override it.
		/// </summary>
		public virtual int SyncInterval
		{
			get { return 5; }
		}

		public bool HasMoreData { get; set; }

		public bool CanRefresh
		{
			// LastRefresh starts at DateTime.MinValue, so the first check passes. Four seconds
			// after a refresh, 4 > 5 is false; six seconds after, it is true.
			get { return (DateTime.Now - LastRefresh).TotalSeconds > SyncInterval; }
		}

		public DateTime LastRefresh { get;  set; }

		/// <summary>
		/// A refresh reloads the feed from the first key instead of adding the newer elements.
		/// </summary>
		protected virtual bool ClearBeforeRefresh => false;

		private ObservableCollectionFast<TElement> _elements;

		public ObservableCollectionFast<TElement> Elements
		{
			get
			{
				return _elements;
			}
			set
			{
				SetPropertyChanged(ref _elements, value);
			}
		}

		protected FeedViewModelBase()
		{
			HasMoreData = true;
			Elements = new ObservableCollectionFast<TElement>();
		}

		private Command _refreshElementsCommand;

		public Command RefreshElementsCommand
		{
			get
			{
				// Created once on first read. It can run only while not busy, not refreshing, and
				// past the SyncInterval.
				return _refreshElementsCommand ?? (_refreshElementsCommand = new Command(async () => await RefreshElements(), () => IsNotBusy && !IsRefreshing && CanRefresh));
			}
		}

		private Command _loadPreviousElementsCommand;

		public Command LoadPreviousElementsCommand
		{
			get
			{
				return _loadPreviousElementsCommand ?? (_loadPreviousElementsCommand = new Command(async () =>
				{
					// HasMoreData is set true in the constructor and in ReReadFeed; this base
					// never clears it.
					if (HasMoreData)
					{
						await LoadPrevious();
					}
				}, () => IsNotBusy));
			}
		}

		protected abstract Task<IEnumerable<TElement>> LoadNext(TKey value);

		protected abstract Task<IEnumerable<TElement>> LoadPrevious(TKey value);

		protected abstract TKey GetFirstKeyValue();

		protected abstract TKey GetLastKeyValue();

		protected abstract TKey GetKeyValue(TElement element);

		/// <summary>
		/// LastRefresh is set after the load completes, so the SyncInterval wait starts from the
		/// end of a refresh.
		/// </summary>
		public virtual async Task RefreshElements()
		{
			if (IsRefreshing)
				return;

			using (new Refreshing(this))
			{
				// An empty or cleared feed loads from the start. Otherwise only items newer than the first
				// key are fetched.
				if (Elements.Count == 0 || ClearBeforeRefresh)
				{
					ResetElements(await LoadPrevious(GetFirstKeyValue()));
				}
				else
				{
					AppendElementsToTop(await LoadNext(GetFirstKeyValue()));
				}

				LastRefresh = DateTime.Now;
			}
		}

		public async Task ReReadFeed()
		{
			if (IsBusy || IsRefreshing)
				return;

			HasMoreData = true;
			// The list is cleared before the load, so the view shows an empty feed while it runs.
			Elements.Clear();

			using (new Refreshing(this))
			{
				ResetElements(await LoadPrevious(GetFirstKeyValue()));
			}
		}

		public async Task LoadPrevious()
		{
			if (IsRefreshing)
				return;

			using (new Refreshing(this))
				AppendElementsToBottom(await LoadPrevious(GetLastKeyValue()));
		}

		public async Task LoadNext()
		{
			if (IsRefreshing)
				return;

			using (new Refreshing(this))
				AppendElementsToTop(await LoadNext(GetFirstKeyValue()));
		}

		/// <summary>
		/// A null result changes nothing, not even State. An empty result sets NoData only when the
		/// feed already holds nothing.
		/// </summary>
		protected virtual void AppendElementsToTop(IEnumerable<TElement> elements)
		{
			if (elements == null)
				return;

			var elementsList = OrderElements(elements);

			if (!elementsList.Any())
			{
				State = Elements.Any() ? HubsState.Normal : HubsState.NoData;
				return;
			}

			// The insert is queued on the main thread, so Elements may not hold the new items yet
			// when this method returns. State is left as it was.
			Device.BeginInvokeOnMainThread(() =>
			{
				Elements.AddRangeTop(elementsList, false);
			});
		}

		protected virtual void AppendElementsToBottom(IEnumerable<TElement> elements)
		{
			if (elements == null)
				return;

			var elementsList = OrderElements(elements);
			
			if (!elementsList.Any())
			{
				State = Elements.Any() ? HubsState.Normal : HubsState.NoData;
				return;
			}

			Device.BeginInvokeOnMainThread(() =>
			{
				Elements.AddRangeBottom(elementsList, false);
			});
		}

		/// <summary>
		/// Sorts by GetKeyValue in descending order, so TKey must be comparable by the default
		/// comparer.
		/// </summary>
		protected virtual List<TElement> OrderElements(IEnumerable<TElement> elements)
		{
			return elements.OrderByDescending(GetKeyValue).ToList();
		}

		public enum HubsState
		{
			Normal,
			NoData
		}

		/// <summary>
		/// A null or empty result clears the feed and sets NoData. Otherwise it sets Normal and
		/// replaces the contents on the calling thread, not queued to the main thread.
		/// </summary>
		protected void ResetElements(IEnumerable<TElement> elements)
		{
			if (elements == null)
			{
				Elements.Clear();
				State = HubsState.NoData;
				return;
			}

			var list = new List<TElement>(OrderElements(elements));

			if (!list.Any())
			{
				Elements.Clear();
				State = HubsState.NoData;
				return;
			}

			State = HubsState.Normal;
			Elements.Reset(list);
		}
	}
}
