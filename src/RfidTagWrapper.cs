/*
 * Immutable snapshot of one tag read for COM clients. It is built empty, from explicit values, or
 * from a pipeline TagReadEvent, whose byte id and byte data are decoded into ASCII strings. The
 * pipeline handler and RfidWrapper.ReadTag both create it from events this way, and RfidWrapper
 * hands it to clients through ReadTag and the NewTag event.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.SensorServices.Rfid;

namespace Microsoft.RfidComWrapper
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("3D994A62-FDFB-4535-93E3-F2A8311425AE")]
    [Serializable]
    public class RfidTagWrapper : IRfidTagWrapper
    {
        private DateTime time;
        private string source;
        private string deviceName;
        private string tagData;
        private string tagId;

        public string TagId
        {
            get
            {
                return tagId;
            }
        }

        public string TagData
        {
            get
            {
                return tagData;
            }
        }

        public string DeviceName
        {
            get
            {
                return deviceName;
            }
        }

        public string Source
        {
            get
            {
                return source;
            }
        }

        public DateTime Time
        {
            get
            {
                return time;
            }
        }

        /// <summary>
        /// Public parameterless constructor, which a COM-creatable class needs. It stamps the local
        /// time and sets every string to empty rather than null.
        /// </summary>
        public RfidTagWrapper()
        {
            time = DateTime.Now;
            source = String.Empty;
            deviceName = String.Empty;
            tagData = String.Empty;
            tagId = String.Empty;
        }

        /// <summary>
        /// Stores the values exactly as given; null strings are not replaced with empty ones here.
        /// </summary>
        public RfidTagWrapper(DateTime time, string source, string deviceName, string tagData, string tagId)
        {
            this.time = time;
            this.source = source;
            this.deviceName = deviceName;
            this.tagData = tagData;
            this.tagId = tagId;
        }

        /// <summary>
        /// Returns null for a null event, so callers can pass the result straight on; PlaceTag then
        /// ignores it.
        /// </summary>
        internal static RfidTagWrapper CreateFromReadTagEvent(TagReadEvent tagReadEvent)
        {
            if (tagReadEvent == null)
            {
                return null;
            }
            byte[] data = tagReadEvent.GetData();
            byte[] id = tagReadEvent.GetId();

            // A null payload or id becomes an empty string. ASCII decoding turns any byte above
            // 127 into '?', so the bytes 0x41 0x42 become "AB".
            return new RfidTagWrapper(tagReadEvent.Time, tagReadEvent.Source, tagReadEvent.DeviceName, 
                data == null ? String.Empty : Encoding.ASCII.GetString(data),
                id == null ? String.Empty : Encoding.ASCII.GetString(id));
        }
    }
}
