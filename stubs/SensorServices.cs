// Stand-in for the RFID server's event handler API (Microsoft.SensorServices.Rfid): the server is not on
// these machines, so only the types and members that this project calls are here.
using System;
using System.Collections.Generic;

namespace Microsoft.SensorServices.Rfid
{
    public enum TagDataSelector
    {
        All
    }

    public enum LockTargets
    {
        None
    }

    public class RfidProcessContext
    {
    }

    public class RfidEventHandlerParameterMetadata
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RfidEventHandlerMethodAttribute : Attribute
    {
    }

    public abstract class RfidEventHandlerBase
    {
        public abstract void Init(Dictionary<string, object> parameters, RfidProcessContext container);
    }

    public class RfidEventHandlerMetadata
    {
        public RfidEventHandlerMetadata(string name, Dictionary<string, RfidEventHandlerParameterMetadata> parameters)
        {
            Name = name;
            Parameters = parameters;
        }

        public string Name { get; private set; }

        public Dictionary<string, RfidEventHandlerParameterMetadata> Parameters { get; private set; }
    }

    public class TagReadEvent
    {
        private readonly byte[] id;
        private readonly byte[] data;

        public TagReadEvent(byte[] id, byte[] data, DateTime time, string source, string deviceName)
        {
            this.id = id;
            this.data = data;
            Time = time;
            Source = source;
            DeviceName = deviceName;
        }

        public DateTime Time { get; private set; }

        public string Source { get; private set; }

        public string DeviceName { get; private set; }

        public byte[] GetId()
        {
            return id;
        }

        public byte[] GetData()
        {
            return data;
        }
    }

    public class PrintLabel
    {
        public PrintLabel(byte[] tagId, byte[] tagData, object first, object second, object third, LockTargets lockTargets)
        {
            TagId = tagId;
            TagData = tagData;
        }

        internal byte[] TagId { get; private set; }

        internal byte[] TagData { get; private set; }
    }
}
