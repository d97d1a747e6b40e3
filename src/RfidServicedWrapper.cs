/*
 * Keeps a tag queue and a tracking flag in a COM+ pooled object whose pool size is fixed at one.
 * Each new RfidServicedWrapper in this code therefore reaches the same state after the previous
 * user disposes it back to the pool. The pipeline handler adds tags, and RfidWrapper turns
 * tracking on and off and removes tags.
 */
using System.Collections.Generic;
using System.EnterpriseServices;
using System.Runtime.InteropServices;

namespace Microsoft.RfidComWrapper
{
    [ComVisible(true)]
    [ObjectPooling(MinPoolSize=1, MaxPoolSize=1)]
    public class RfidServicedWrapper : ServicedComponent
    {
        private bool tagTracking;
        private List<RfidTagWrapper> tagQueue = new List<RfidTagWrapper>();

        /// <summary>
        /// Returning true sends the instance back to the pool on Dispose instead of discarding it.
        /// This is what keeps the flag and queue alive between callers.
        /// </summary>
        protected override bool CanBePooled()
        {
            return true;
        }

        public void StartTagTracking()
        {
            tagTracking = true;
        }

        public void StopTagTracking()
        {
            tagTracking = false;
        }

        public void PlaceTag(RfidTagWrapper tag)
        {
            // Null tags are dropped, and so are tags that arrive while tracking is off; neither is
            // buffered.
            if(tag != null && tagTracking)
            {
                lock(tagQueue)
                {
                    tagQueue.Add(tag);
                }
            }
        }

        public RfidTagWrapper ReadTag()
        {
            lock(tagQueue)
            {
                if (tagQueue.Count > 0)
                {
                    // The newest tag is taken first. With A then B queued, the first call returns
                    // B and the next returns A.
                    RfidTagWrapper tag = tagQueue[tagQueue.Count - 1];
                    tagQueue.RemoveAt(tagQueue.Count - 1);
                    return tag;
                }
            }
            return null;
        }
    }
}
