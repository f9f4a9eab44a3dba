using System;
using System.Collections.Generic;

namespace Common.CoreStandard.ViewModel
{
    /// <summary>
    /// A named group whose items are taken out of the list while it is minimized and put back when it is expanded.
    /// </summary>
    public class HideableNamedGroup<T> : NamedGroup<T> where T : class
    {
        private readonly List<T> _hiddenItems = new List<T>();

        public HideableNamedGroup(IEnumerable<T> list) : base(list)
        {
        }

        public bool IsMinimized { get; private set; }

        public event EventHandler<MinimizationChangedEventArgs> MinimizationChanged;

        public void ChangeMinimized()
        {
            IsMinimized = !IsMinimized;
            if (IsMinimized)
            {
                _hiddenItems.AddRange(this);
                Clear();
            }
            else
            {
                AddRangeBottom(_hiddenItems);
                _hiddenItems.Clear();
            }

            MinimizationChanged?.Invoke(this, new MinimizationChangedEventArgs(IsMinimized));
        }
    }

    public class MinimizationChangedEventArgs : EventArgs
    {
        public MinimizationChangedEventArgs(bool isMinimized)
        {
            IsMinimized = isMinimized;
        }

        public bool IsMinimized { get; }
    }
}
