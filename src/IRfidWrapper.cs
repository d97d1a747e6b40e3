/*
 * Dual COM interface for clients to write, count and read tags on a named device and to switch
 * event tracking. After each call they check ErrorCode and ErrorMessage instead of catching
 * exceptions.
 */
using System.Runtime.InteropServices;

namespace Microsoft.RfidComWrapper
{
    [ComVisible(true)]
    [Guid("C98BD7FF-8B59-484a-BA4D-B3EF1F52E402")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IRfidWrapper
    {
        void WriteTag(string deviceName, string tagId, string tagData);
        int TagsCount(string deviceName);
        RfidTagWrapper ReadTag(string deviceName, int index);
        int ErrorCode { get; }
        string ErrorMessage { get; }
        bool StartEventsTracking();
        bool StopEventsTracking();
    }
}
