using System.Collections.Generic;
using cyveNex.Entities;
using cyveNex.Entities.Interfaces;

namespace TestPlugin
{
    // A public helper type exported ahead of the plug-in, which the loader must pass over.
    public static class Marks
    {
        /// <summary>
        /// Reads the section's "type" setting; if Configs has no "type" key, the Dictionary indexer
        /// throws KeyNotFoundException.
        /// </summary>
        public static string Of(IPlugin plugin) => plugin.Configs["type"];
    }

    // A plug-in for the tests: it marks what it was run on with its section name and type.
    public class RecordingPlugin : IBookingFilePlugin, ITransactionPlugin, ISegmentPlugin
    {
        public string Name { get; set; }

        public Dictionary<string, string> Configs { get; set; }

        public void Process(Transaction transaction, BookingFile bf, object data)
        {
            // Each overload keys its mark by Name, so two sections of this plug-in leave two
            // separate marks.
            bf.FileData.Props[Name] = Marks.Of(this);
        }

        public void Process(Transaction transaction, object data)
        {
            transaction.ParseWarnings.Add(Name + " " + Marks.Of(this));
        }

        public void Process(Transaction transaction, BookingFile bookingFile, Segment segment, object data)
        {
            segment.SegmentProps[Name] = Marks.Of(this);
        }
    }
}
