/*
 * Orders feed elements by their Time value: each element's key is its time, and the first and last
 * keys come from the first and last elements of Elements, or are the current time when Elements is
 * empty.
 */
using System;

namespace Common.CoreStandard.ViewModel
{
    public abstract class TimelineViewModelBase<TElement> : FeedViewModelBase<DateTime, TElement> where TElement : class, ITimeEntity
    {
        protected override DateTime GetKeyValue(TElement element)
        {
            return element.Time;
        }

        protected override DateTime GetFirstKeyValue()
        {
            return Elements.Count == 0 ? DateTime.Now : Elements[0].Time;
        }

        protected override DateTime GetLastKeyValue()
        {
            return Elements.Count == 0 ? DateTime.Now : Elements[Elements.Count - 1].Time;
        }
    }
}
