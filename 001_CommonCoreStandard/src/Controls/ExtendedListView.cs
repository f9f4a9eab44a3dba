using System;
using System.Collections;
using Xamarin.Forms;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// List view that reports when its last row appears, so the page can load the next portion.
	/// </summary>
	public class ExtendedListView : ListView
	{
		public event Action ScrolledToBottom;

		public ExtendedListView()
		{
			ItemAppearing += (sender, args) =>
			{
				if (ItemsSource is IList list && list.Count > 0 && Equals(list[list.Count - 1], args.Item))
					ScrolledToBottom?.Invoke();
			};
		}
	}
}
