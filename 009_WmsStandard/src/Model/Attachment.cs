/*
 * An attachment record read from JSON, each property mapped to an upper-case key, such as NDOR to
 * Ndor and DATETIMEADD to DateTimeAdd.
 */
using System;
using Newtonsoft.Json;

namespace WmsStandard.Model
{
    public class Attachment
    {
        [JsonProperty("NDOR")] public int Ndor { get; set; }
        [JsonProperty("FILENAME")] public string FileName { get; set; }
        [JsonProperty("USER")] public string User { get; set; }
        [JsonProperty("DATETIMEADD")] public DateTime DateTimeAdd { get; set; }
        [JsonProperty("ISMY")] public bool IsMy { get; set; }
        [JsonProperty("FILEEXT")] public string FileExt { get; set; }
    }
}
