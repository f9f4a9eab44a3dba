/*
 * Realm record that keeps an item locally as JSON text, with a primary key, a document identifier,
 * type, QR code, date added and a sync flag. The Item, Process and ParentItem properties are
 * ignored by Realm and convert to and from the stored strings: reading deserializes a new copy
 * each time, and writing serializes the value and subscribes to its Content.ElementChanged so
 * later edits to that same object are written back. Changes made to a copy returned by a getter
 * are not saved unless it is assigned again.
 */
using Newtonsoft.Json;
using Realms;
using System;
using Common.CoreStandard.Tools;
using Newtonsoft.Json.Linq;

namespace WmsStandard.Model
{
    public class RealmItem : RealmObject
    {
        [PrimaryKey]
        public string LocalDatabaseKey { get; set; }

        public string DocumentId { get; set; }

        public string Type { get; set; }

        public string QrCode { get; set; }

        public DateTimeOffset DateAdd { get; set; }
        
        public bool IsSync { get; set; }

        /// <summary>
        /// The private setters mean these strings change only through the serialize helper.
        /// </summary>
        public string SerializedProcess { get; private set; }

        public string SerializedItem { get; private set; }

        /// <summary>
        /// This property has no setter, so Realm stores nothing for it and it always returns null.
        /// </summary>
        public string SerializedParentItem
        {
            get => null;
        }

        [Ignored]
        public Process Process
        {
            get
            {
                // With nothing stored, a new empty Process is returned rather than null.
                if (SerializedProcess == null) {
                    return new Process();
                } else {
                    return JsonConvert.DeserializeObject<Process>(SerializedProcess);
                }
            }
            set
            {
                // The value is written at once; the handler then re-serializes it whenever its
                // content raises ElementChanged. Each assignment adds another handler.
                serialize(value);
                value.Content.ElementChanged += (sender, args) => serialize(value);
            }

        }

        [Ignored]
        public Item Item
        {
            get
            {
                if (SerializedItem == null) {
                    return new Item();
                } else {
                    return JsonConvert.DeserializeObject<Item>(SerializedItem);
                }
            }
            set
            {
                serialize(value);
                value.Content.ElementChanged += (sender, args) => serialize(value);
            }
        }

        [Ignored]
        public Item ParentItem
        {
            get
            {
                // SerializedParentItem is always null, so this getter always returns a new empty
                // Item.
                if (SerializedParentItem == null) {
                    return new Item();
                } else {
                    return JsonConvert.DeserializeObject<Item>(SerializedParentItem);
                }
            }
            set
            {
                // serialize chooses the target by runtime type, so an Item assigned here is
                // written into SerializedItem.
                serialize(value);
                value.Content.ElementChanged += (sender, args) => serialize(Item);
            }
        }

        /// <summary>
        /// Chooses the column by runtime type: a Process goes to SerializedProcess and an Item to
        /// SerializedItem. Any other type, or null, leaves both unchanged.
        /// </summary>
        private void serialize(object position)
        {
            if (position is Process) {
                SerializedProcess = JsonConvert.SerializeObject(position);
            }
            if (position is Item) 
            {
                SerializedItem = JsonConvert.SerializeObject(position);
            }
        }
    }
}
