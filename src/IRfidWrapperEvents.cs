/*
 * Dispatch-only COM source interface. Clients sink it to receive NewTag, dispatch id 1, for each
 * tag the wrapper delivers.
 */
using System.Runtime.InteropServices;

namespace Microsoft.RfidComWrapper
{
    [Guid("0D9E8DE8-5A66-4b90-A44F-B38AC63CF078")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IRfidWrapperEvents
    {
        [DispId(1)]
        void NewTag(RfidTagWrapper tag);
    }
}
