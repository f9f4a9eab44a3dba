using System;
using System.Collections.Generic;
using System.Linq;
using Common.CoreStandard;
using Common.CoreStandard.ViewModel;

namespace Belralio.ViewModel
{
    /// <summary>
    /// Timeline stored oldest first: elements are sorted by ascending time, so the first key is the
    /// last element and the last key is the first element; newer elements go to the bottom.
    /// </summary>
    public abstract class ReversedTimelineViewModelBase<TElement> : FeedViewModelBase<DateTime, TElement> where TElement : class, ITimeEntity
    {
        protected override List<TElement> OrderElements(IEnumerable<TElement> elements)
        {
            return elements.OrderBy(GetKeyValue).ToList();
        }

        protected override void AppendElementsToTop(IEnumerable<TElement> elements)
        {
            base.AppendElementsToBottom(elements);
        }

        protected override void AppendElementsToBottom(IEnumerable<TElement> elements)
        {
            base.AppendElementsToTop(elements);
        }

        protected override DateTime GetKeyValue(TElement element)
        {
            return element.Time;
        }

        protected override DateTime GetFirstKeyValue()
        {
            if (Elements.Count != 0)
            {
                return Elements[Elements.Count-1].Time;
            }
            // An empty feed uses the current time as its key.
            return DateTime.Now;
        }

        protected override DateTime GetLastKeyValue()
        {
            if (Elements.Count != 0)
            {
                return Elements[0].Time;
            }
            return DateTime.Now;
        }
    }
}
