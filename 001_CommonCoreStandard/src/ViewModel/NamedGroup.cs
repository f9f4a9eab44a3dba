/*
 * Observable collection built from an item sequence, with a settable Name string kept alongside
 * its items.
 */
using System.Collections.Generic;
using Common.CoreStandard.Tools;

namespace Common.CoreStandard.ViewModel
{
	public class NamedGroup<T> : ObservableCollectionFast<T> where T: class
	{
		public NamedGroup(IEnumerable<T> list) : base(list)
		{
		}

		public string Name { get; set; }
	}
}
