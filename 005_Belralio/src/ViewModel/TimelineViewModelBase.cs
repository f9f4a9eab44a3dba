/*
 * Timeline base keyed by element time: Elements[0] gives the first key and the last element gives
 * the last key. When the list is empty, both keys fall back to the current local time.
 */
using System;
using Common.CoreStandard;
using Common.CoreStandard.ViewModel;

namespace Belralio.ViewModel
{
    public abstract class TimelineViewModelBase<TElement> : FeedViewModelBase<DateTime, TElement> where TElement : class, ITimeEntity
    {
        protected override DateTime GetKeyValue(TElement element)
        {
            return element.Time;
        }

        protected override DateTime GetFirstKeyValue()
        {
            if (Elements.Count != 0)
            {
                return Elements[0].Time;
            }
            return DateTime.Now;
        }

        protected override DateTime GetLastKeyValue()
        {
            if (Elements.Count != 0)
            {
                return Elements[Elements.Count-1].Time;
            }
            return DateTime.Now;
        }
    }
}
