/*
 * Completes each booking file of a transaction. Its segments are looked up and converted in
 * parallel and passed to the segment plugins. They are then reordered by UTC start, non-air starts
 * are aligned with air arrivals, and the file's date limits and segment count are refreshed.
 * Errors are traced, not thrown.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using cyveNex.Entities;
using cyveNex.Settings;

namespace cyveNex.Helpers {
    public class TransactionHelper {
        public async Task ProcessSegments(Transaction transaction) {
            if (transaction == null) {
                return;
            }

            foreach (var bkngFile in transaction.BookingFiles) {
                try {
                    var tasks = new System.Collections.Generic.List<Task>();
                    foreach (var segment in bkngFile.Segments) {
                        // Segments of one file run concurrently, so segment plugins can be called
                        // at the same time for one transaction and booking file. Each task
                        // captures its own segment, since the foreach variable is new on every
                        // pass.
                        var task = Task.Factory.StartNew(() =>
                        {
                            ProcessSegment(segment, transaction.DoLocationLookup, transaction.DoConvert2Utc);
                            foreach (var plugin in ApplicationConfiguration.SegmentPlugins) {
                                plugin.Process(transaction, bkngFile, segment, null);
                            }
                        });
                        tasks.Add(task);
                    }
                    // If any task fails, the exception is traced, and sorting and post-processing
                    // still run.
                    await Task.WhenAll(tasks);
                } catch (Exception e) {
                    Trace.WriteLine(e.Message);
                }

                //Sort by UTC
                try {
                    var sorted = bkngFile.Segments.OrderBy(x => x.StartDateTimeUtc).ToList();
                    // The sorted copy refills the same list, so other holders of Segments see the
                    // new order.
                    bkngFile.Segments.Clear();
                    bkngFile.Segments.AddRange(sorted);
                } catch (Exception e) {
                    Trace.WriteLine(e.Message);
                }

                //Post Process all Non-Air Segments to overcome the time limitations of Air segment (Shows only dep time)
                foreach (var nonAirSegment in bkngFile.Segments.Where(x => !x.SegmentType.Equals("AIR", StringComparison.InvariantCulture))) {
                    // Among air segments that end on the local day this segment starts, the one
                    // that starts last gives its arrival as this segment's start. So a hotel
                    // beginning on a landing day starts at the landing time. The UTC start is not
                    // changed here.
                    var airSegment = bkngFile.Segments.Where(x => x.SegmentType.Equals("AIR", StringComparison.InvariantCulture) && x.EndDateTimeLocal.Year == nonAirSegment.StartDateTimeLocal.Year &&
                    x.EndDateTimeLocal.Month == nonAirSegment.StartDateTimeLocal.Month && x.EndDateTimeLocal.Day == nonAirSegment.StartDateTimeLocal.Day).OrderBy(x => x.StartDateTimeLocal);
                    if (airSegment != null && airSegment.Any()) {
                        nonAirSegment.StartDateTimeLocal = airSegment.LastOrDefault().EndDateTimeLocal;
                    }
                }
                bkngFile.CalculateDateLimits();
                bkngFile.FileData.Attrs.NbrSegments = bkngFile.Segments.Count;
            }
        }

        /// <summary>
        /// The end location defaults to the start location object. Lookup runs before conversion so
        /// the time zones it fills are used, and conversion then overwrites the UTC times. Errors,
        /// such as a null start location during conversion, are traced.
        /// </summary>
        public void ProcessSegment( Segment segment, bool doLocationLookup, bool doConvert2Utc) {
            try {
                var dataLookUp = new APIDataLookUp();
                if (segment.EndLocation == null) {
                    segment.EndLocation = segment.StartLocation;
                }
                if (doLocationLookup) {
                    segment.StartDateTimeUtc = dataLookUp.GetLocation(segment.StartLocation, segment.StartDateTimeLocal);
                    segment.EndDateTimeUtc = dataLookUp.GetLocation(segment.EndLocation, segment.EndDateTimeLocal);
                    dataLookUp.GetSupplierName(segment.Supplier);
                }
                if (doConvert2Utc) {
                    segment.StartDateTimeUtc = dataLookUp.UpdateTime2UTC(segment.StartDateTimeLocal, segment.StartLocation.TimeZone);
                    segment.EndDateTimeUtc = dataLookUp.UpdateTime2UTC(segment.EndDateTimeLocal, segment.EndLocation.TimeZone);
                }

            } catch (Exception e) {
                Trace.WriteLine(e.Message);
            }
        }
    }
}
