/*
 * COM-creatable facade that lets COM clients work with RFID devices. Each synchronous call opens
 * its own DeviceConnection to print or fetch tags. A background polling loop, started in the
 * constructor, pulls tags from the shared pooled queue and raises the NewTag COM event. Every
 * public call first clears the error state and records failures in ErrorCode and ErrorMessage
 * instead of throwing. No tags are queued or raised until StartEventsTracking succeeds.
 */
using System;
using System.Collections.ObjectModel;
using System.IO.SensorServices.Rfid.Client;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.SensorServices.Rfid;

namespace Microsoft.RfidComWrapper
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("2E00C9EB-9400-450e-B6B8-F3BB6E4B4816")]
    [ComSourceInterfaces(typeof(IRfidWrapperEvents))]
    public class RfidWrapper : IRfidWrapper, IDisposable
    {
        /// <summary>
        /// Holds the outcome of the last call: code 0 and an empty message after success, code 1
        /// and the exception message after a failure.
        /// </summary>
        private string errorMessage;
        private int errorCode;
        private bool disposed;
        /// <summary>
        /// Per-instance flag that gates the polling loop. It is separate from the tracking flag
        /// held in the shared pooled object.
        /// </summary>
        private bool eventsTracking;
        /// <summary>
        /// Handlers run on the thread-pool thread of the polling loop, not on the thread that
        /// subscribed.
        /// </summary>
        public event NewTagEventHandler NewTag;

        /// <summary>
        /// The polling loop starts at construction and runs on a pool thread until Dispose sets
        /// disposed or the wrapper is collected; it only dequeues tags while tracking is on.
        /// </summary>
        public RfidWrapper()
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(ReadRfidEvents), new WeakReference(this));
        }


        /// <summary>
        /// Polls the pooled RfidServicedWrapper every 500 ms and raises NewTag for at most one tag
        /// per pass, so a burst of tags is delivered at two per second. It holds the wrapper only
        /// weakly between passes, so a client that releases it without Dispose lets it be collected.
        /// </summary>
        private static void ReadRfidEvents(object state)
        {
            RfidWrapper wrapper;
            // The target is recovered from the weak reference on each pass and cleared at the end
            // of the pass. This way no strong reference is held across the sleep.
            while ((wrapper = ((WeakReference)state).Target as RfidWrapper) != null && !wrapper.disposed)
            {
                if (wrapper.eventsTracking)
                {
                    try
                    {
                        RfidTagWrapper tag = null;
                        // One pass takes at most one tag, the newest one queued.
                        using (RfidServicedWrapper rfid = new RfidServicedWrapper())
                        {
                            tag = rfid.ReadTag();
                        }
                    
                        if (tag != null)
                        {
                            // The delegate is copied before the check, so an unsubscribe between
                            // the check and the call cannot leave a null handler to invoke.
                            NewTagEventHandler newTagHandler = wrapper.NewTag;
                            if (newTagHandler != null)
                            {
                                newTagHandler(tag);
                            }
                        }
                    }
                    catch (Exception error)
                    {
                        // Failures from the pooled object or from a subscriber land in ErrorCode
                        // and ErrorMessage, and the loop keeps running. The next public call's
                        // ResetState clears them.
                        wrapper.HandleError(error);
                    }
                }
                wrapper = null;
                Thread.Sleep(500);
            }
        }

        public void WriteTag(string deviceName, string tagId, string tagData)
        {
            ResetState();
            // Any non-ASCII character in tagId or tagData is encoded as '?'.
            ASCIIEncoding encoding = new ASCIIEncoding();
            try
            {
                using (DeviceConnection connection = new DeviceConnection(deviceName))
                {
                    connection.Open();
                    // Prints one label carrying the encoded id and payload with LockTargets.None.
                    // The device name serves as both the connection target and the print target.
                    connection.PrintTag(deviceName, new PrintLabel(encoding.GetBytes(tagId), 
                        encoding.GetBytes(tagData), null, null, 
                        null, LockTargets.None), 1, null, null, null);
                    connection.Close();
                }
            }
            catch (Exception error)
            {
                HandleError(error);
            }
        }

        public int TagsCount(string deviceName)
        {
            ResetState();
            try
            {
                using(DeviceConnection connection = new DeviceConnection(deviceName))
                {
                    connection.Open();
                    // Fetches all tags the device reports in order to count them, so each call
                    // reads the full list.
                    ReadOnlyCollection<TagReadEvent> tags = connection.GetTags(deviceName, TagDataSelector.All, null, null);
                    connection.Close();
                    return tags.Count;
                }
            }
            catch (Exception error)
            {
                HandleError(error);
            }
            // Reached only after an exception. A 0 with ErrorCode 1 means failure, while a 0 with
            // ErrorCode 0 means the device reported no tags.
            return 0;
        }

        public RfidTagWrapper ReadTag(string deviceName, int index)
        {
            ResetState();
            try
            {
                using (DeviceConnection connection = new DeviceConnection(deviceName))
                {
                    connection.Open();
                    ReadOnlyCollection<TagReadEvent> tags = connection.GetTags(deviceName, TagDataSelector.All, null, null);
                    connection.Close();

                    // The index is zero-based and checked against a fresh fetch, which may differ
                    // from what TagsCount saw. With 3 tags, index 3 or -1 sets code 1 and returns
                    // null without throwing.
                    if (index < 0 || index >= tags.Count)
                    {
                        errorCode = 1;
                        errorMessage = "Tag index is invalid.";
                        return null;
                    }
                    else
                    {
                        return RfidTagWrapper.CreateFromReadTagEvent(tags[index]);
                    }
                }
            }
            catch (Exception error)
            {
                HandleError(error);
            }
            return null;
        }

        public int ErrorCode
        {
            get
            {
                return errorCode;
            }
        }

        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
        }

        public bool StartEventsTracking()
        {
            ResetState();
            try
            {
                using (RfidServicedWrapper rfid = new RfidServicedWrapper())
                {
                    // Tracking on the shared pooled object is switched on first. If that throws,
                    // this wrapper's own flag stays off and false is returned.
                    rfid.StartTagTracking();
                }
                eventsTracking = true;
                return true;
            }
            catch (Exception error)
            {
                HandleError(error);
            }
            return false;
        }

        public bool StopEventsTracking()
        {
            ResetState();
            try
            {
                using (RfidServicedWrapper rfid = new RfidServicedWrapper())
                {
                    // Because the pooled object is shared, this stops queueing for every client,
                    // not only this wrapper.
                    rfid.StopTagTracking();
                }
                eventsTracking = false;
                return true;
            }
            catch (Exception error)
            {
                HandleError(error);
            }
            return false;
        }

        /// <summary>
        /// The code is always 1, so only the exception message tells failures apart.
        /// </summary>
        private void HandleError(Exception error)
        {
            errorCode = 1;
            errorMessage = error.Message;
        }

        private void ResetState()
        {
            errorCode = 0;
            errorMessage = String.Empty;
        }


        [ComVisible(false)]
        public delegate void NewTagEventHandler(RfidTagWrapper tag);

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~RfidWrapper()
        {
            Dispose(false);
        }

        /// <summary>
        /// Only sets the flag, and both Dispose and the finalizer take this path with no other
        /// cleanup. The polling loop sees the flag on its next pass and exits up to 500 ms later.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
            }
        }

        #endregion
    }
}
