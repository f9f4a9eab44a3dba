/*
 * Persists one process as a JSON column in a SQLite row keyed by a string, with type, QR code,
 * date and sync flag as plain columns. The Process property is rebuilt from JSON on each read.
 * Assigning it serializes the process and re-serializes it whenever its content raises
 * ElementChanged.
 */
using System;
using Newtonsoft.Json;
using SQLite;
using WmsStandard.Model;

namespace WmsStandard.Repository
{
    [Table("LocalDatabaseProcess")]
    public class LocalDatabaseProcess
    {
        [Column("LocalDatabaseKey")]
        [PrimaryKey]
        public string LocalDatabaseKey { get; set; }

        [Ignore]
        public Process Process
        {
            get
            {
                if (SerializedProcess == null)
                {
                    // Before any process is stored, reads return a new unsynced process carrying
                    // this row's Type.
                    return new Process {Type = Type, IsSync = false};
                }
                return JsonConvert.DeserializeObject<Process>(SerializedProcess);
            }
            set
            {
                serialize(value);
                value.Content.ElementChanged += (sender, args) => { serialize(value); };
            }
        }

        [Column("Type")]
        public string Type { get; set; }

        [Column("QrCode")]
        public string QrCode { get; set; }

        [Column("DateAdd")]
        public DateTime DateAdd { get; set; }
        
        [Column("IsSync")]
        public bool IsSync { get; set; }

        [Column("SerializedProcess")]
        public string SerializedProcess { get; private set; }

        private void serialize(Process process)
        {
            // A null process is skipped, so the column keeps its last JSON.
            if (process != null)
            {
                SerializedProcess = JsonConvert.SerializeObject(process);
            }
        }
    }
}
