/*
 * Configuration of one process kind: its fields, filters, flags for reserving and scanning, access
 * parameters, methods, sort values and grid layout limits. Members without JsonProperty attributes
 * are bound by property name, which Newtonsoft matches without regard to case when reading.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using WmsStandard.Helpers;
namespace WmsStandard.Model
{
    public class ProcessProperties
    {
        /// <summary>
        /// The JSON key QUOTAID fills WebCalculationQuotaId.
        /// </summary>
        [JsonProperty("QUOTAID")]
        public string WebCalculationQuotaId { get; set; }

        public List<ContentField> Fields { get; set; }

        public List<FilterField> FilterFields { get; set; }

        public bool CanReserve { get; set; } = false;

        public bool CanScanQr { get; set; } = false;

        public bool NeedScanConfirmation { get; set; } = false;

        public bool InputQr { get; set; } = false;

        public AccessParams AccessParams { get; set; } 

        public List<Method> Methods { get; set; }


        public string SourceCode { get; set; }

        public string AttachmentsAlias { get; set; }

        public int SortOrder { get; set; }

        public int SortProcess { get; set; }
        
        public string ProcessGroupName { get; set; }

        public int MaxColumnIndex { get; set; }

        public int MaxRowIndex { get; set; }

        public int DescriptionFormat { get; set; }

        /// <summary>
        /// A plain cast of the stored integer; a number that is not a defined DescriptionFormat
        /// member still converts without an error and yields an unnamed enum value.
        /// </summary>
        public DescriptionFormat DescriptionFormatType { get => (DescriptionFormat)DescriptionFormat; }

       public ProcessProperties()
       {
           // AccessParams is created here so a freshly constructed instance never starts with it
           // null.
           AccessParams = new AccessParams();
       }
    }
}
