/*
 * Stores a process, an item and a parent item as JSON columns in a SQLite row keyed by a string.
 * The object properties are excluded from the table and rebuilt from the JSON on each read.
 * Assigning an object serializes it at once and subscribes to its content's ElementChanged event,
 * so later edits to that same instance rewrite the stored JSON.
 */
using System;
using Newtonsoft.Json;
using SQLite;
using WmsStandard.Model;

namespace WmsStandard.Repository
{
    [Table("LocalDatabaseItem")]
    public class LocalDatabaseItem
    {
        [PrimaryKey]
        [Column("LocalDatabaseKey")]
        public string LocalDatabaseKey { get; set; }

        [Ignore]
        public Process Process
        {
            // Each read deserializes a new copy, so edits to the returned object are not stored
            // unless it is assigned back. With no stored JSON, an empty Process is returned.
            get
            {
                if (SerializedProcess == null)
                {
                    return new Process();
                }
                return JsonConvert.DeserializeObject<Process>(SerializedProcess);
            }
            set
            {
                serialize(value);
                // The handler keeps the assigned instance alive, and each assignment adds a
                // further handler. Assigning null throws here, because Content is dereferenced.
                value.Content.ElementChanged += (sender, args) => { serialize(value); };
            }
        }

        [Ignore]
        public Item Item
        {
            get
            {
                if (SerializedItem == null)
                {
                    return new Item();
                }
                return JsonConvert.DeserializeObject<Item>(SerializedItem);
            }
            set
            {
                serialize(value);
                value.Content.ElementChanged += (sender, args) => { serialize(value); };
            }
        }
        
        [Ignore]
        public Item ParentItem
        {
            get
            {
                if (SerializedParentItem == null)
                {
                    return new Item();
                }
                return JsonConvert.DeserializeObject<Item>(SerializedParentItem);
            }
            set
            {
                // Serialized directly rather than through serialize, which would write an Item
                // into SerializedItem instead.
                SerializedParentItem = JsonConvert.SerializeObject(value);
                value.Content.ElementChanged += (sender, args) => { SerializedParentItem = JsonConvert.SerializeObject(value); };
            }
        }

        [Column("DocumentId")]
        public string DocumentId { get; set; }

        [Column("QrCode")]
        public string QrCode { get; set; }

        [Column("DateAdd")]
        public DateTime DateAdd { get; set; }

        [Column("IsSync")]
        public bool IsSync { get; set; }

        /// <summary>
        /// The private setter means only the object setters and their change handlers write these
        /// columns.
        /// </summary>
        [Column("SerializedProcess")]
        public string SerializedProcess { get; private set; }

        [Column("SerializedItem")]
        public string SerializedItem { get; private set; }

        [Column("SerializedParentItem")]
        public string SerializedParentItem { get; private set; } = null;

        /// <summary>
        /// Dispatches on the runtime type. For null, or for anything that is neither Process nor
        /// Item, both columns stay unchanged.
        /// </summary>
        private void serialize(object position)
        {
            if (position is Process)
            {
                SerializedProcess = JsonConvert.SerializeObject(position);
            }
            if (position is Item)
            {
                SerializedItem = JsonConvert.SerializeObject((Item) position);
            }
        }
    }
}
