/*
 * Turns each CarSegment element of the booking XML into a CAR segment on the booking file, reading
 * from the XmlDocument of the FileImporter given to the constructor. A bad node is skipped with a
 * parse warning, and the outer handler logs the same kind of warning if the node selection itself
 * fails.
 */
using cyveNex.Entities;
using System;
using System.Globalization;
using System.Xml;

namespace cyveNex.Travelport
{
    public class CarSegments
	{
        public FileImporter FileImporter { get; set; }

        public CarSegments(FileImporter fileImporter)
        {
            FileImporter = fileImporter;
        }

        public void Read(Transaction importTransaction, BookingFile bf)
        {
            try
            {
                foreach (XmlNode xmlNode in FileImporter.XmlDocument.SelectNodes("/GIDS/BookingFareData/BookingData/TravelSegments/CarSegment"))
                {
                    // The segment is added only after every field converts, so a missing element
                    // or bad number drops that car but not the ones after it. Unlike the air and
                    // hotel readers, this warning does not include the node's XML.
                    try
                    {
                        CarSegment carSegment = new CarSegment();
                        Segment seg = new Segment { SegmentData = carSegment, SegmentType = "CAR" };

                        seg.SegmentNbr = Convert.ToInt32(xmlNode["SegmentNbr"].InnerText, CultureInfo.InvariantCulture);
                        seg.Status = xmlNode["StatusCode"].InnerText;
                        var ymd = xmlNode["PickUpDate"].InnerText;
                        // PickUpDate and ReturnDate are read as YYYYMMDD by substring position and
                        // carry no time, so both ends of the rental fall at midnight.
                        seg.StartDateTimeLocal = new DateTime(Convert.ToInt32(ymd.Substring(0, 4), CultureInfo.InvariantCulture), Convert.ToInt32(ymd.Substring(4, 2), CultureInfo.InvariantCulture), Convert.ToInt32(ymd.Substring(6, 2), CultureInfo.InvariantCulture));
                        ymd = xmlNode["ReturnDate"].InnerText;
                        seg.EndDateTimeLocal = new DateTime(Convert.ToInt32(ymd.Substring(0, 4), CultureInfo.InvariantCulture), Convert.ToInt32(ymd.Substring(4, 2), CultureInfo.InvariantCulture), Convert.ToInt32(ymd.Substring(6, 2), CultureInfo.InvariantCulture));
                        seg.StartLocation = new Entities.Location { LocationCode = xmlNode["CityCode"].InnerText };
                        seg.Supplier = new Supplier { SupplierCode = xmlNode["VendorCode"].InnerText };
                        // NumberOfCars must be an integer string; any other value throws and skips
                        // the segment.
                        carSegment.NbrCars = Convert.ToInt32(xmlNode["NumberOfCars"].InnerText, CultureInfo.InvariantCulture);
                        carSegment.CarCode = xmlNode["CarType"].InnerText;
                        carSegment.ConfirmNbr = xmlNode["ConfirmationNbr"].InnerText;

                        bf.Segments.Add(seg);
                    }
                    catch (Exception xe)
                    {
                        importTransaction.ParseWarnings.Add("Error processing GDS Car: " + xe.Message);
                    }

                }
            }
            catch (Exception xe)
            {
                importTransaction.ParseWarnings.Add("Error processing GDS Car: " + xe.Message);
            }
        }
	}
}
