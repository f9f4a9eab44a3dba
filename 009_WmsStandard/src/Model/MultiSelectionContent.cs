/*
 * Turns a dictionary of identifier-to-label pairs into an observable list of selectable entries.
 * Each key becomes an Id and each value a Name, so {"A":"Alpha"} yields one entry with Id "A" and
 * Name "Alpha".
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace WmsStandard.Model
{
    public class MultiSelectionItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class MultiSelectionContent
    {

        public ObservableCollection<MultiSelectionItem> MultiItemCollection { get; set; }
        public MultiSelectionContent(Dictionary<string, string> multiSelectionSource)
        {
            // The collection is created before the null check, so a null source leaves it empty
            // but never null.
            MultiItemCollection = new ObservableCollection<MultiSelectionItem>();
            if (multiSelectionSource == null) return;
            foreach (var keyValue in multiSelectionSource)
            {
                MultiItemCollection.Add(new MultiSelectionItem { Id = keyValue.Key, Name = keyValue.Value });
            }
        }

    }
}
