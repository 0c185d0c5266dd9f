using System.Collections.Generic;
using cyveNex.Entities;
using cyveNex.Entities.Interfaces;

namespace TestPlugin
{
    // A plug-in for the tests: it marks what it was run on with its section name and type.
    public class RecordingPlugin : IBookingFilePlugin, ITransactionPlugin, ISegmentPlugin
    {
        public string Name { get; set; }

        public Dictionary<string, string> Configs { get; set; }

        public void Process(Transaction transaction, BookingFile bf, object data)
        {
            bf.FileData.Props[Name] = Configs["type"];
        }

        public void Process(Transaction transaction, object data)
        {
            transaction.ParseWarnings.Add(Name + " " + Configs["type"]);
        }

        public void Process(Transaction transaction, BookingFile bookingFile, Segment segment, object data)
        {
            segment.SegmentProps[Name] = Configs["type"];
        }
    }
}
