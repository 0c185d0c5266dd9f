/*
 * Holds one booking record: its header data, segments, passengers, plugin payloads and a history
 * flag. CalculateDateLimits derives the first and last segment times from the segments and writes
 * them into FileData.Attrs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace cyveNex.Entities
{
    [Serializable]
    public class BookingFile
    {
        public FileData FileData { get; set; } = new FileData();

        public List<Segment> Segments { get; } = new List<Segment>();

        public List<Passenger> Passengers { get; } = new List<Passenger>();

        public List<object> PluginData { get; set; } = new List<object>();

        public bool AirTicketHistory { get; set; }

        /// <summary>
        /// Sets both limits to the create date when there are no segments or when reading them
        /// throws.
        /// </summary>
        public void CalculateDateLimits()
        {
            if ((Segments != null) && (Segments.Count != 0))
            {
                try
                {
                    // Sorts by start time only, so the last limit is the end of the
                    // latest-starting segment. With segments starting 08:00 and ending 20:00, and
                    // starting 10:00 and ending 12:00, the last limit is 12:00.
                    var list = Segments.OrderBy(x => x.StartDateTimeUtc).ToList();
                    FileData.Attrs.FirstSegmentDateTime = list.FirstOrDefault().StartDateTimeUtc;
                    FileData.Attrs.LastSegmentDateTime = list.LastOrDefault().EndDateTimeUtc;
                }
                catch
                {
                    // Reached if, for example, a null segment in the list makes the sort key
                    // throw.
                    FileData.Attrs.FirstSegmentDateTime = FileData.Attrs.CreateDate;
                    FileData.Attrs.LastSegmentDateTime = FileData.Attrs.CreateDate;
                }
            }
            else
            {
                FileData.Attrs.FirstSegmentDateTime = FileData.Attrs.CreateDate;
                FileData.Attrs.LastSegmentDateTime = FileData.Attrs.CreateDate;
            }
        }
    }
}
