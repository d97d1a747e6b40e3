// Stand-in for the RFID server's client connection (System.IO.SensorServices.Rfid.Client): the server and
// its devices are not on these machines, so each device is a list of tags kept in this process's memory,
// keyed by device name.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.SensorServices.Rfid;

namespace System.IO.SensorServices.Rfid.Client
{
    public class DeviceConnection : IDisposable
    {
        private static readonly Dictionary<string, List<TagReadEvent>> devices = new Dictionary<string, List<TagReadEvent>>();
        private readonly string deviceName;
        private List<TagReadEvent> tags;

        public DeviceConnection(string deviceName)
        {
            this.deviceName = deviceName;
        }

        public void Open()
        {
            if (String.IsNullOrEmpty(deviceName))
            {
                throw new ArgumentException("No device is named '" + deviceName + "'.");
            }
            lock (devices)
            {
                if (!devices.TryGetValue(deviceName, out tags))
                {
                    tags = new List<TagReadEvent>();
                    devices.Add(deviceName, tags);
                }
            }
        }

        public void Close()
        {
            tags = null;
        }

        public void Dispose()
        {
            Close();
        }

        public void PrintTag(string sourceName, PrintLabel label, int copies, object first, object second, object third)
        {
            lock (devices)
            {
                for (int copy = 0; copy < copies; copy++)
                {
                    tags.Add(new TagReadEvent(label.TagId, label.TagData, DateTime.Now, sourceName, deviceName));
                }
            }
        }

        public ReadOnlyCollection<TagReadEvent> GetTags(string sourceName, TagDataSelector selector, object first, object second)
        {
            lock (devices)
            {
                return new List<TagReadEvent>(tags).AsReadOnly();
            }
        }
    }
}
