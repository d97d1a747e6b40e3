/*
 * Runs the RFID wrapper end to end from the command line. The first argument names a device, and
 * each later `id:data` argument is written to it; the program then prints the tag count and reads
 * each tag back by index. Next it subscribes to NewTag, starts event tracking and plays the
 * server's side by handing every tag the device connection returns to an RfidEventsHandler. The
 * main thread waits on the `arrived` counter, which the NewTag handler raises, until it matches
 * the number handed, and only then stops tracking.
 */
using System;
using System.Collections.Generic;
using System.IO.SensorServices.Rfid.Client;
using System.Threading;
using Microsoft.RfidComWrapper;
using Microsoft.SensorServices.Rfid;

namespace RfidExample
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // At least one tag argument must follow the device name, otherwise nothing is done.
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: RfidExample.exe <device name> <tag id>:<tag data> [...]");
                return;
            }
            string deviceName = args[0];
            int arrived = 0;
            using (RfidWrapper wrapper = new RfidWrapper())
            {
                // The COM client's part.
                for (int i = 1; i < args.Length; i++)
                {
                    // Splitting into at most two parts cuts only at the first colon: "T1:a:b"
                    // gives id "T1" and data "a:b", and "T1" alone gives empty data.
                    string[] tag = args[i].Split(new char[] { ':' }, 2);
                    wrapper.WriteTag(deviceName, tag[0], tag.Length > 1 ? tag[1] : String.Empty);
                    // ErrorCode reflects only the most recent wrapper call, so it is checked right
                    // after each one.
                    PrintError(wrapper);
                }
                int count = wrapper.TagsCount(deviceName);
                Console.WriteLine("TagsCount: " + count);
                PrintError(wrapper);
                for (int index = 0; index < count; index++)
                {
                    RfidTagWrapper tag = wrapper.ReadTag(deviceName, index);
                    PrintError(wrapper);
                    // ReadTag gives null when the read fails, with the reason left in ErrorCode.
                    if (tag != null)
                    {
                        Console.WriteLine("ReadTag " + index + ": " + Describe(tag));
                    }
                }
                // The increment is atomic because the loop below reads the counter while NewTag
                // may be raised from another thread.
                wrapper.NewTag += delegate(RfidTagWrapper tag)
                {
                    Console.WriteLine("NewTag: " + Describe(tag));
                    Interlocked.Increment(ref arrived);
                };
                // Tracking starts before any tag is handed to the server side, since tags handed
                // while tracking is off are not delivered.
                wrapper.StartEventsTracking();
                PrintError(wrapper);

                // The RFID server's part: its process pipeline hands each tag the device sees to the handler.
                Console.WriteLine("Handler: " + RfidEventsHandler.GetEventHandlerMetadata(false).Name);
                RfidEventsHandler handler = new RfidEventsHandler();
                handler.Init(new Dictionary<string, object>(), new RfidProcessContext());
                int handed = 0;
                using (DeviceConnection connection = new DeviceConnection(deviceName))
                {
                    connection.Open();
                    foreach (TagReadEvent tagReadEvent in connection.GetTags(deviceName, TagDataSelector.All, null, null))
                    {
                        handler.HandleTagReadEvent(tagReadEvent);
                        handed++;
                    }
                    connection.Close();
                }

                // NewTag takes one tag every 500 ms.
                DateTime deadline = DateTime.Now.AddMilliseconds(1000 + 600 * handed);
                // Allows one second plus 600 ms per handed tag, 100 ms more than the 500 ms pace,
                // polling every 100 ms: three tags allow 2800 ms, and the loop ends as soon as all
                // three have arrived.
                while (arrived < handed && DateTime.Now < deadline)
                {
                    Thread.Sleep(100);
                }
                wrapper.StopEventsTracking();
                PrintError(wrapper);
            }
        }

        private static string Describe(RfidTagWrapper tag)
        {
            return tag.TagId + " data=" + tag.TagData + " device=" + tag.DeviceName + " source=" + tag.Source + " time=" + tag.Time;
        }

        private static void PrintError(RfidWrapper wrapper)
        {
            if (wrapper.ErrorCode != 0)
            {
                Console.WriteLine("ErrorCode " + wrapper.ErrorCode + ": " + wrapper.ErrorMessage);
            }
        }
    }
}
