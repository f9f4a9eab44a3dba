/*
 * Opens child-item pages for one level of an item hierarchy and passes reread requests up to
 * parent items, with all traffic running through MessagingCenter. SubscribeToNavigationEvents
 * waits on a key for the next level and, when a matching item arrives, fetches the current
 * navigation through the delegate. It then pushes either a page typed to the single child kind or
 * a generic items page. SubscribeParentToRereadEvents turns a child's reread request into a reread
 * message addressed to its parent item's type. Subscriptions are registered against this instance.
 * The unsubscribe method removes only the reread one and must build the same key.
 */
using Common.CoreStandard.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using WmsStandard.Model;
using WmsStandard.ViewModel;
using Xamarin.Forms;

namespace WmsStandard.View
{
    public class HierarchyNavigation 
    {
        /// <summary>
        /// Called each time a message arrives rather than captured once, so the stack being
        /// inspected is the one current at that moment.
        /// </summary>
        public Func<INavigation> GetNavigation { get; set; }
        public int Level { get; set; }
        public string HierarchyPageType { get; set; }

        public HierarchyNavigation(Func<INavigation> navigation, int level, string hierarchyPageType) : this(navigation, level)
        {
            HierarchyPageType = hierarchyPageType;
        }

        public HierarchyNavigation(Func<INavigation> navigation,  int level)
        {
            GetNavigation = navigation;
            Level = level;
        }

        public void SubscribeToNavigationEvents(ProcessViewModel processViewModel)
        {
            // Listens one level down: a navigator at Level 1 handles "OpenChildItems2".
            var subscribriptionKey = string.Format(@"OpenChildItems{0}", Level + 1);
            MessagingCenter.Subscribe<ItemViewModel>(this, subscribriptionKey, (ItemViewModel parentItem) =>
            {
                // Items whose Type does not match this navigator's HierarchyPageType are ignored,
                // so several navigators can share the same level key.
                if (!HierarchyPageType.CompareEx(parentItem.Type))
                {
                    return;
                }

                var navi = GetNavigation();

                // An empty stack, or one already holding a hierarchy page at Level + 1, stops the
                // push; this prevents stacking a duplicate child page.
                if (stackEmptyOrContainsDesiredLevel(navi))
                {
                    return;
                }

                var childrenItemTypes = getChildrenItemTypes(processViewModel, parentItem);

                // With exactly one child type, a page specific to that type is opened. With zero
                // or several, the generic items page is opened instead.
                if (childrenItemTypes.Count == 1)
                {
                    var childItem = childrenItemTypes.First();
                    ProcessPositionType type = new ProcessPositionType { Id = childItem.Key, Name = childItem.Key };
                    // The child view model gets Level + 1, so its own navigator subscribes one
                    // level deeper.
                    var vm = new ProcessPositionsTypeViewModel(processViewModel, type, childItem.Value, parentItem) { CellarRuleList = childItem.Value.CellarRuleList, Level = Level + 1, Navigation = navi};
                    navi.SmartPush(new ItemsPage(vm), true);
                }
                else
                {
                    navi.SmartPush(new BaseItemsPage(processViewModel, parentItem), true);
                }
            }, null);
        }

        public void SubscribeParentToRereadEvents(ProcessPositionsTypeViewModel processPositionsTypeViewModel)
        {
            var subscribriptionKey = string.Format(@"SendMessageRereadParentItem{0}", HierarchyPageType);
            MessagingCenter.Subscribe<ItemViewModel>(this, subscribriptionKey, (ItemViewModel itemViewModel) =>
            {
                var parentItem = processPositionsTypeViewModel.ItemCollection.FirstOrDefault(item => item.Id.CompareEx(itemViewModel.ParentItemId));
                if (parentItem == null)
                {
                    return;
                }

                // Re-addresses the message by the parent's Type, so only listeners for that type
                // react.
                var eventKey = string.Format(@"RereadParentItem{0}", parentItem.Type);
                MessagingCenter.Send(parentItem, eventKey);
            }, null);
        }

        public void UnubscribeParentToRereadEvents(ItemsPage itemsPage)
        {
            // Must match the key format at subscription; the OpenChildItems subscription is left
            // in place.
            var subscribriptionKey = string.Format(@"SendMessageRereadParentItem{0}", HierarchyPageType);
            MessagingCenter.Unsubscribe<ItemViewModel>(this, subscribriptionKey);
        }

        private static List<KeyValuePair<string, ProcessItemProperties>> getChildrenItemTypes(ProcessViewModel processViewModel, ItemViewModel parentItem)
        {
            // Entries with a blank ParentItemType are skipped, and the match uses plain string
            // equality.
            return processViewModel.ProcessItemProperties.Where(itemProperties => !string.IsNullOrWhiteSpace(itemProperties.Value.ParentItemType) && parentItem.Type == itemProperties.Value.ParentItemType).ToList();
        }

        private bool stackEmptyOrContainsDesiredLevel(INavigation navigation)
        {
            return !navigation.NavigationStack.Any()|| navigation.NavigationStack.Any(page =>
            {
                var hierarchyPage = page as IHierarchyPage;
                return hierarchyPage != null && hierarchyPage.HierarchyNavigation.Level == Level + 1;
            });
        }
    }
}
