/*
 * Dual COM interface that gives COM clients one tag read as a read-only identifier, payload,
 * device name, source and timestamp.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.RfidComWrapper
{
    [ComVisible(true)]
    [Guid("D9A73738-E77D-4c0b-BF40-EBC81E7B0D16")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IRfidTagWrapper
    {
        string TagId { get; }
        string TagData { get; }
        string DeviceName { get; }
        string Source { get; }
        DateTime Time { get; }
    }
}
