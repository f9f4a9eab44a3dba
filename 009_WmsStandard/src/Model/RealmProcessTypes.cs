using Newtonsoft.Json;
using Realms;
using System.Collections.Generic;

namespace WmsStandard.Model
{
    /// <summary>
    /// This is the Realm data structure corresponding to ProcessType
    /// </summary>
    /// <seealso cref="Realms.RealmObject" />
    [Preserve(AllMembers = true)]
    public class RealmProcessTypes : RealmObject
    {
        /// <summary>
        /// The one instance is always stored under the same fixed key, so writing it again replaces
        /// the cached list instead of adding a second copy.
        /// </summary>
        [Preserve]
        [PrimaryKey]
        [MapTo("Key")]
        public string Key { get; set; } //PrimartyKey with fixed key is foreseen, because only one instance of this class will be used to store content in Realm

        [Preserve]
        [MapTo("AppId")]
        public string AppId{ get; set; }

        [Preserve]
        [MapTo("WebServiceUrl")]
        public string WebServiceUrl { get; set; }

        /// <summary>
        /// Gets the process types.
        /// </summary>
        /// <value>
        /// The process types.
        /// </value>
        [Preserve]
        [MapTo("ProcessTypes")]
        public IList<RealmProcessType> ProcessTypes { get; } //A realm data structure cannot be inserted directly, so it is encapsulated in RealmProcessType.
    }


    /// <summary>
    /// Encapsulating a ProcessType. This is necessary because Realm structures cannot be inserted directly.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RealmProcessType : RealmObject
    {
        [Preserve]
        [MapTo("Id")]
        [PrimaryKey]
        public string Id { get; set; }

        [Preserve]
        [MapTo("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets the serialized process type.
        /// </summary>
        /// <value>
        /// The serialized process type.
        /// </value>
        [Preserve]
        [MapTo("SerializedProcessType")]
        public string SerializedProcessType { get; private set; } //content is serialized as json via c# class ProcessType

        /// <summary>
        /// Gets or sets the processtype.
        /// </summary>
        /// <value>
        /// The processtype.
        /// </value>
        [Ignored]
        public ProcessType ProcessType
        {
            get
            {
                // Entries stored without JSON fall back to a ProcessType built from Id and Name
                // only; every other field is left at its default.
                if (SerializedProcessType == null)
                    return new ProcessType { Id = Id, Name = Name };
                else
                    return JsonConvert.DeserializeObject<ProcessType>(SerializedProcessType);
            }
            // A null value is ignored, so the existing serialized JSON is kept rather than
            // cleared.
            set
            {
                serialize(value);
            }
        }

        /// <summary>
        /// The JSON is the full copy of the ProcessType; Id and Name are separate columns so they
        /// can be read without deserializing.
        /// </summary>
        private void serialize(ProcessType processType)
        {
            if (processType != null)
                SerializedProcessType = JsonConvert.SerializeObject(processType);
        }
    }
}
