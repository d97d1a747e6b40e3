/*
 * Event handler for the RFID processing pipeline. It copies each tag read into the shared pooled
 * queue that RfidWrapper polls, then passes the event on unchanged. Its metadata is built lazily
 * on first request with no parameters under the name RfidComWrapper, and Init needs no setup.
 */
using System;
using System.Collections.Generic;
using Microsoft.SensorServices.Rfid;

namespace Microsoft.RfidComWrapper
{
    [CLSCompliant(false)]
    public class RfidEventsHandler : RfidEventHandlerBase
    {
        public override void Init(Dictionary<string, object> parameters, RfidProcessContext container)
        {}

        private static RfidEventHandlerMetadata RfidMetadata;
        public static RfidEventHandlerMetadata GetEventHandlerMetadata(bool vendorExtensionAlso)
        {
            if (RfidMetadata == null)
            {
                Dictionary<string, RfidEventHandlerParameterMetadata> input = new Dictionary<string, RfidEventHandlerParameterMetadata>();
                RfidMetadata = new RfidEventHandlerMetadata("RfidComWrapper", input);
            }


            return RfidMetadata;
        }

        #region Event handling methods
        [RfidEventHandlerMethodAttribute]
        public TagReadEvent HandleTagReadEvent(TagReadEvent tagReadEvent)
        {
            // The pool holds one object, so this gets the same instance and queue that RfidWrapper
            // reads from. PlaceTag drops the tag unless tracking was started.
            using(RfidServicedWrapper rfid = new RfidServicedWrapper())
            {
                rfid.PlaceTag(RfidTagWrapper.CreateFromReadTagEvent(tagReadEvent));
            }
            // The event is returned untouched, so copying the tag here does not consume the read.
            return tagReadEvent;
        }
        #endregion
    }
}
