/*
 * Parameters for requesting processes: document and type codes, a free-text query or QR value, a
 * reserved flag, a search time, a direction and extra filters per key.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WmsStandard.Model
{
    public class ProcessRetrieveParams
    {
        public string DocumentId { get; set; }

        public string ProcessTypeCode { get; set; }

        public string Query { get; set; }


        public string Qr { get; set; }

        public bool Reserved { get; set; }

        /// <summary>
        /// A non-nullable DateTime, so it is DateTime.MinValue unless set.
        /// </summary>
        public DateTime SearchDateTime { get; set; }
        
        public int Direction { get; set; }

        public Dictionary<string, FilterParams> AdditionalFilter { get; set; }
    }
}
