/*
 * Exercises RfidWrapper against the in-memory device stub and the pooled component. The tests
 * cover writing, counting and reading tags, the error code and message left by each call, and
 * delivery through NewTag of tags handed to RfidEventsHandler. They also check that Dispose ends
 * polling, the handler metadata and the fixed COM identities. Event tests hand tags to a handler
 * and then wait, through WaitFor, on a list that the NewTag delegate from Subscribe fills.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.SensorServices.Rfid;
using Xunit;

namespace Microsoft.RfidComWrapper.Tests
{
    // The pooled component and the in-memory devices are shared by the whole process, so every test stays
    // in this one class, where xunit never runs two at once.
    public class RfidWrapperTests
    {
        [Fact]
        public void WrittenTagsAreCountedAndReadBack()
        {
            using (RfidWrapper wrapper = new RfidWrapper())
            {
                wrapper.WriteTag("Dock1", "TAG-1", "pallet");
                // The non-ASCII character is expected back as '?', so tag data survives only as
                // ASCII.
                wrapper.WriteTag("Dock1", "TAG-2", "box-\u00fc");
                Assert.Equal(2, wrapper.TagsCount("Dock1"));
                RfidTagWrapper first = wrapper.ReadTag("Dock1", 0);
                RfidTagWrapper second = wrapper.ReadTag("Dock1", 1);
                Assert.Equal(0, wrapper.ErrorCode);
                Assert.Equal(new[] { "TAG-1", "pallet", "Dock1" }, new[] { first.TagId, first.TagData, first.DeviceName });
                Assert.Equal(new[] { "TAG-2", "box-?", "Dock1" }, new[] { second.TagId, second.TagData, second.DeviceName });
            }
        }

        [Fact]
        public void FailuresSetErrorCodeAndTheNextGoodCallClearsIt()
        {
            using (RfidWrapper wrapper = new RfidWrapper())
            {
                wrapper.WriteTag("Gate2", "TAG-3", "crate");
                // Gate2 holds one tag, so index 1 is out of range: ReadTag gives null and sets
                // error code 1.
                Assert.Null(wrapper.ReadTag("Gate2", 1));
                Assert.Equal(1, wrapper.ErrorCode);
                Assert.Equal("Tag index is invalid.", wrapper.ErrorMessage);

                // An empty device name also fails, giving a count of 0 and code 1.
                Assert.Equal(0, wrapper.TagsCount(String.Empty));
                Assert.Equal(1, wrapper.ErrorCode);
                Assert.NotEmpty(wrapper.ErrorMessage);

                // A successful call resets both the code and the message.
                Assert.Equal(1, wrapper.TagsCount("Gate2"));
                Assert.Equal(0, wrapper.ErrorCode);
                Assert.Equal(String.Empty, wrapper.ErrorMessage);
            }
        }

        [Fact]
        public void TrackedTagsReachNewTagAndUntrackedTagsAreDropped()
        {
            RfidEventsHandler handler = new RfidEventsHandler();
            handler.Init(new Dictionary<string, object>(), new RfidProcessContext());
            List<RfidTagWrapper> received = new List<RfidTagWrapper>();
            using (RfidWrapper wrapper = Subscribe(received))
            {
                Assert.True(wrapper.StartEventsTracking());
                TagReadEvent tagReadEvent = ReadEvent("TAG-4", "pallet");
                // HandleTagReadEvent returns the very event it was given.
                Assert.Same(tagReadEvent, handler.HandleTagReadEvent(tagReadEvent));
                WaitFor(received, 1);
                Assert.Equal(new[] { "TAG-4", "pallet", "Dock3", "Antenna1" },
                    new[] { received[0].TagId, received[0].TagData, received[0].DeviceName, received[0].Source });
                // While the one pooled object is held, the polling loop waits for it, so both tags are queued first.
                using (RfidServicedWrapper held = new RfidServicedWrapper())
                {
                    held.PlaceTag(new RfidTagWrapper(DateTime.Now, "Antenna1", "Dock3", "crate", "TAG-7"));
                    held.PlaceTag(new RfidTagWrapper(DateTime.Now, "Antenna1", "Dock3", "bin", "TAG-8"));
                }
                WaitFor(received, 3);
                // The two queued tags arrive last-in first-out: TAG-8, placed second, is delivered
                // before TAG-7.
                Assert.Equal(new[] { "TAG-8", "TAG-7" }, new[] { received[1].TagId, received[2].TagId });

                Assert.True(wrapper.StopEventsTracking());
                // A tag handed while tracking is stopped is not delivered after tracking restarts;
                // the 1200 ms sleep covers more than two polls at the 500 ms pace.
                handler.HandleTagReadEvent(ReadEvent("TAG-5", "box"));
                wrapper.StartEventsTracking();
                Thread.Sleep(1200);
                wrapper.StopEventsTracking();
                Assert.Equal(3, received.Count);
            }
        }

        [Fact]
        public void DisposeEndsThePollingLoop()
        {
            List<RfidTagWrapper> disposedReceived = new List<RfidTagWrapper>();
            List<RfidTagWrapper> received = new List<RfidTagWrapper>();
            RfidWrapper disposed = Subscribe(disposedReceived);
            disposed.StartEventsTracking();
            disposed.Dispose();
            Thread.Sleep(700);
            // A handler that was never given Init still accepts the tag, and its null data is
            // later delivered as an empty string.
            new RfidEventsHandler().HandleTagReadEvent(ReadEvent("TAG-6", null));
            Thread.Sleep(700);
            // TAG-6 stays queued until this second wrapper tracks, while the disposed wrapper's
            // list stays empty.
            using (RfidWrapper wrapper = Subscribe(received))
            {
                wrapper.StartEventsTracking();
                WaitFor(received, 1);
                wrapper.StopEventsTracking();
            }
            Assert.Equal("TAG-6", received[0].TagId);
            Assert.Equal(String.Empty, received[0].TagData);
            Assert.Empty(disposedReceived);
        }

        [Fact]
        public void HandlerMetadataIsBuiltOnceWithNoParameters()
        {
            RfidEventHandlerMetadata metadata = RfidEventsHandler.GetEventHandlerMetadata(false);
            Assert.Equal("RfidComWrapper", metadata.Name);
            Assert.Empty(metadata.Parameters);
            // The metadata object is built once, so both flag values give the same instance.
            Assert.Same(metadata, RfidEventsHandler.GetEventHandlerMetadata(true));
        }

        [Fact]
        public void ComContractKeepsItsGuidsAndDispatchIds()
        {
            // The interface GUIDs, NewTag's dispatch id 1 and the source interface are pinned
            // because COM clients bind to them.
            Assert.Equal(new Guid("C98BD7FF-8B59-484a-BA4D-B3EF1F52E402"), typeof(IRfidWrapper).GUID);
            Assert.Equal(new Guid("D9A73738-E77D-4c0b-BF40-EBC81E7B0D16"), typeof(IRfidTagWrapper).GUID);
            Assert.Equal(new Guid("0D9E8DE8-5A66-4b90-A44F-B38AC63CF078"), typeof(IRfidWrapperEvents).GUID);
            Assert.Equal(1, typeof(IRfidWrapperEvents).GetMethod("NewTag").GetCustomAttribute<DispIdAttribute>().Value);
            Assert.Contains(typeof(IRfidWrapperEvents).FullName, typeof(RfidWrapper).GetCustomAttribute<ComSourceInterfacesAttribute>().Value);
            Assert.True(typeof(IRfidWrapper).IsAssignableFrom(typeof(RfidWrapper)));
            Assert.True(typeof(IRfidTagWrapper).IsAssignableFrom(typeof(RfidTagWrapper)));
        }

        private static RfidWrapper Subscribe(List<RfidTagWrapper> received)
        {
            RfidWrapper wrapper = new RfidWrapper();
            wrapper.NewTag += delegate(RfidTagWrapper tag)
            {
                // NewTag may be raised on the polling thread, so additions are locked.
                lock (received)
                {
                    received.Add(tag);
                }
            };
            return wrapper;
        }

        private static TagReadEvent ReadEvent(string tagId, string tagData)
        {
            // Null data stays null so tests can see how the wrapper delivers missing data; every
            // event comes from Antenna1 on Dock3.
            return new TagReadEvent(Encoding.ASCII.GetBytes(tagId), tagData == null ? null : Encoding.ASCII.GetBytes(tagData),
                DateTime.Now, "Antenna1", "Dock3");
        }

        private static void WaitFor(List<RfidTagWrapper> received, int count)
        {
            // Polls every 50 ms for up to five seconds, then asserts the exact count, so extra
            // tags fail the test as well.
            DateTime deadline = DateTime.Now.AddSeconds(5);
            while (received.Count < count && DateTime.Now < deadline)
            {
                Thread.Sleep(50);
            }
            Assert.Equal(count, received.Count);
        }
    }
}
