using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Common.CoreStandard.Tools
{
    /// <summary>
    /// An observable collection whose batch changes raise one Reset notification instead of one per item.
    /// </summary>
    public class ObservableCollectionFast<T> : ObservableCollection<T>
    {
        public ObservableCollectionFast()
        {
        }

        public ObservableCollectionFast(IEnumerable<T> collection) : base(collection)
        {
        }

        public ObservableCollectionFast(List<T> list) : base(list)
        {
        }

        /// <summary>
        /// Inserts the range before the current items, in its order (reversed when reverse is set).
        /// </summary>
        public void AddRangeTop(IEnumerable range, bool reverse = false)
        {
            var index = 0;
            batch(range, reverse, item => Items.Insert(index++, item));
        }

        /// <summary>
        /// Appends the range after the current items, in its order (reversed when reverse is set).
        /// </summary>
        public void AddRangeBottom(IEnumerable range, bool reverse = false)
        {
            batch(range, reverse, Items.Add);
        }

        /// <summary>
        /// Replaces all items with the range (which may be this collection itself).
        /// </summary>
        public void Reset(IEnumerable range)
        {
            CheckReentrancy();
            var items = list(range, false);
            Items.Clear();
            items.ForEach(Items.Add);
            notifyReset();
        }

        /// <summary>
        /// Removes every item of the range that is in the collection.
        /// </summary>
        public void Remove(IEnumerable range)
        {
            CheckReentrancy();
            if (list(range, false).Count(Items.Remove) > 0)
            {
                notifyReset();
            }
        }

        private void batch(IEnumerable range, bool reverse, Action<T> add)
        {
            CheckReentrancy();
            var items = list(range, reverse);
            if (items.Count > 0)
            {
                items.ForEach(add);
                notifyReset();
            }
        }

        private static List<T> list(IEnumerable range, bool reverse)
        {
            var items = range?.Cast<T>().ToList() ?? new List<T>();
            if (reverse)
            {
                items.Reverse();
            }

            return items;
        }

        private void notifyReset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
