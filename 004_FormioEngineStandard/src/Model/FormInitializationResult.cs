using Newtonsoft.Json;

namespace FormioEngineStandard.Model
{
    /// <summary>
    /// Payload of the FORMIO.GET reply. Every part is kept as a raw string and not parsed further
    /// here.
    /// </summary>
    public class FormInitializationResult
    {
        /// <summary>
        /// Код формио.
        /// </summary>
        [JsonProperty("UNFORMIO")]
        public string FormCode { get; set; }

        /// <summary>
        /// Компоненты.
        /// </summary>
        [JsonProperty("COMPONENTS")]
        public string Components { get; set; }

        /// <summary>
        /// Сабмишин.
        /// </summary>
        [JsonProperty("SUBMISSION")]
        public string Submission { get; set; }

        /// <summary>
        /// Свойтсва.
        /// </summary>
        [JsonProperty("PROPERTIES")]
        public string Properties { get; set; }

        /// <summary>
        /// КастомСтилы.
        /// </summary>
        [JsonProperty("customStyles")]
        public string CustomStyles { get; set; }
    }
}
