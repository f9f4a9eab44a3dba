/*
 * Realm record that keeps a process locally as JSON text next to its primary key, type, QR code,
 * date added and sync flag. The Process property converts to and from that text: each read
 * deserializes a fresh copy, and each write serializes the value and re-serializes it whenever its
 * Content raises ElementChanged.
 */
using Newtonsoft.Json;
using Realms;
using System;
using Common.CoreStandard.Tools;

namespace WmsStandard.Model
{
    public class RealmProcess : RealmObject
    {
        [PrimaryKey]
        public string LocalDatabaseKey { get; set; }

        public string Type { get; set; }

        public string QrCode { get; set; }

        public DateTimeOffset DateAdd { get; set; }

        public bool IsSync { get; set; }

        public string SerializedProcess { get; private set; }

        [Ignored]
        public Process Process
        {
            get
            {
                if (SerializedProcess == null)
                {
                    // With nothing stored yet, the returned Process takes Type from this record
                    // and is marked unsynced.
                    return new Process { Type= Type , IsSync = false}; 
                }
                else
                {
                    return JsonConvert.DeserializeObject<Process>(SerializedProcess);
                }
            }
            set
            {
                serialize(value);
                // Each assignment adds another handler to the assigned object's content.
                value.Content.ElementChanged += (sender, args) => serialize(value);
            }

        }

        private void serialize(Process process)
        {
            // A null process leaves the stored JSON unchanged.
            if (process!=null)
            {
                SerializedProcess = JsonConvert.SerializeObject(process);
            }
        }
    }
}
