/*
 * Turns Amadeus HHL and HTL U-lines into hotel Segments appended to the importer's BookingFile.
 * Each public reader uses the configured regex masks in AmadeusSettings when any are set, and
 * otherwise reads fixed ';'-separated field positions. Short dates are resolved with
 * ReaderFunctions.ParseFileDate against the booking file's CreateDate, so the D- section must
 * already have been parsed. Failures are rethrown with the offending line, and ParseUSection turns
 * them into transaction warnings.
 */
using cyveNex.Settings;
using System;
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;

namespace cyveNex.Amadeus
{
	public class HotelSegments
	{
		public void ReadHHLSegment(string line, FileImporter importer)
		{
			try
			{
				var readerFunctions = new ReaderFunctions();

				// The cast relies on FileImporter having set GDSConfig to AmadeusSettings; a
				// non-empty HHLMask list replaces the positional parsing completely.
				if ((ApplicationConfiguration.GDSConfig as AmadeusSettings).HHLMask.Count > 0)
				{
					ParseHHLRegex(line, importer);
					return;
				}

				// Legacy Field Positions
				var hotelSegment = new Entities.HotelSegment();
				var segment = new Entities.Segment { SegmentData = hotelSegment, SegmentType = "HTL" };
				var lineTokens = line.Split(';');
				// In HHL, ';' field 1 carries everything: a three-digit segment number, then
				// space-separated bits where bit 1 is the chain code and bit 2 is the status plus
				// room count. For example, "HK01" gives Status "HK" and NbrRooms 1.
				var lineBits = lineTokens[1].Split(' ');
				segment.SegmentNbr = Convert.ToInt32(lineTokens[1].Substring(0, 3),
					CultureInfo.InvariantCulture);
				segment.Supplier = new Entities.Supplier { SupplierCode = lineBits[1] };
				segment.Status = lineBits[2].Substring(0, 2);
				hotelSegment.NbrRooms = Convert.ToInt32(lineBits[2].Substring(2, 2),
					CultureInfo.InvariantCulture);
				var tempDate =
					readerFunctions.ParseFileDate(
						importer.BookingFile.FileData.Attrs.CreateDate,
						lineTokens[1].Substring(lineTokens[1].Length - 5, 5));
				// The check-in date comes from the last five characters of field 1 and gets a
				// fixed 15:00 time; check-out below comes from field 2 at 10:00.
				segment.StartDateTimeLocal = new DateTime(tempDate.Year, tempDate.Month,
					tempDate.Day, 15, 0, 0);

				tempDate = readerFunctions.ParseFileDate(
					importer.BookingFile.FileData.Attrs.CreateDate,
					lineTokens[2]);


				segment.EndDateTimeLocal = new DateTime(tempDate.Year, tempDate.Month,
					tempDate.Day, 10, 0, 0);

				segment.StartLocation = new Entities.Location { LocationCode = lineTokens[3] };
				// Address data sits at fixed fields 41–48, and field 46 is not read.
				hotelSegment.HotelName = lineTokens[41];
				hotelSegment.Address.Add(lineTokens[42]);
				hotelSegment.Address.Add(lineTokens[43]);
				hotelSegment.City = lineTokens[44];
				hotelSegment.Region = lineTokens[45];
				hotelSegment.Country = lineTokens[47];
				hotelSegment.PostCode = lineTokens[48];

				try
				{
					// The passenger is field 92 without its first character and leading zeros,
					// e.g. "X01" gives "1"; a missing field gives "0".
					segment.PaxRef = lineTokens[92].Substring(1).TrimStart('0');
				}
				catch (Exception)
				{
					segment.PaxRef = "0";
				}

				importer.BookingFile.Segments.Add(segment);
			}
			catch (Exception ex)
			{
				throw new Exception($"Error parsing U Section HHL:{ex.Message}{Environment.NewLine}{line}");
			}
		}

		public void ReadHTLSegment(string line, FileImporter importer)
		{
			try
			{
				var readerFunctions = new ReaderFunctions();

				if ((ApplicationConfiguration.GDSConfig as AmadeusSettings).HTLMask.Count > 0)
				{
					ReadHTLRegex(line, importer);
					return;
				}

				// Legacy Field Positions
				var hotelSegment = new Entities.HotelSegment();
				var segment = new Entities.Segment { SegmentData = hotelSegment, SegmentType = "HTL" };
				var lineTokens = line.Split(';');
				// In HTL, field 1 gives only the segment number. Field 2 holds status+rooms and
				// the check-in date, and the dates keep whatever time ParseFileDate returns.
				var lineBits = lineTokens[2].Split(' ');
				segment.SegmentNbr = Convert.ToInt32(lineTokens[1].Substring(0, 3),
					CultureInfo.InvariantCulture);
				segment.Supplier = new Entities.Supplier();
				segment.Status = lineBits[0].Substring(0, 2);
				hotelSegment.NbrRooms = Convert.ToInt32(lineBits[0].Substring(2, 2),
					CultureInfo.InvariantCulture);
				segment.StartDateTimeLocal =
					readerFunctions.ParseFileDate(
						importer.BookingFile.FileData.Attrs.CreateDate, lineBits[1]);

				segment.EndDateTimeLocal = readerFunctions.ParseFileDate(
					importer.BookingFile.FileData.Attrs.CreateDate, lineTokens[3]);

				segment.StartLocation = new Entities.Location { LocationCode = lineTokens[4] };
				// Field 6 is "NAME/part/part/...". Address parts are collected until a part from
				// the third item onward contains '-'. For example, "H/A/B/P-1" gives name "H" and
				// address "A","B".
				var endBits = lineTokens[6].Split('/');
				hotelSegment.HotelName = endBits[0].Trim();
				var addressBits = new ArrayList();
				for (int i = 1; i <= endBits.Length - 1; i++)
				{
					try
					{
						if (endBits[i].Contains("-") & i > 1)
						{
							break;
						}

						addressBits.Add(endBits[i].Trim());
					}
					catch (Exception)
					{
					}
				}

				try
				{
					hotelSegment.Address.AddRange((string[])addressBits.ToArray(typeof(string)));
				}
				catch (Exception)
				{
				}

				try
				{
					segment.PaxRef = lineTokens[7].Substring(1).TrimStart('0');
				}
				catch (Exception)
				{
					segment.PaxRef = "0";
				}

				importer.BookingFile.Segments.Add(segment);
			}
			catch (Exception ex)
			{
				throw new Exception($"Error parsing U Section HTL:{ex.Message}{Environment.NewLine}{line}");
			}
		}

		private void ParseHHLRegex(string line, FileImporter importer)
		{
			var hotelSegment = new Entities.HotelSegment();
			var segment = new Entities.Segment { SegmentData = hotelSegment, SegmentType = "HTL" };
			try
			{
				// The first mask that matches wins. If none matches, m holds the last failed
				// match, its groups are empty, and the seg_nbr conversion throws.
				Match m = null;
				foreach (var mask in (ApplicationConfiguration.GDSConfig as AmadeusSettings).HHLMask)
				{
					var regex = new Regex(mask);
					m = regex.Match(line);
					if (m.Success)
					{
						break;
					}
				}

				try
				{
					var readerFunctions = new ReaderFunctions();

					// Groups are read by name; a name absent from the mask yields an empty value.
					// This is harmless for the text fields but makes the numeric conversions
					// throw.
					segment.SegmentNbr = Convert.ToInt32(m.Groups["seg_nbr"].Value,
						CultureInfo.InvariantCulture);
					segment.Supplier = new Entities.Supplier { SupplierCode = m.Groups["chain_code"].Value };
					segment.Status = m.Groups["status"].Value;
					hotelSegment.NbrRooms = Convert.ToInt32(m.Groups["nbr_rooms"].Value,
						CultureInfo.InvariantCulture);

					segment.StartDateTimeLocal =
						readerFunctions.ParseFileDate(
							importer.BookingFile.FileData.Attrs.CreateDate, m.Groups["check_in"].Value);

					segment.EndDateTimeLocal =
						readerFunctions.ParseFileDate(
							importer.BookingFile.FileData.Attrs.CreateDate, m.Groups["check_out"].Value);

					segment.StartLocation = new Entities.Location { LocationCode = m.Groups["city_code"].Value };
					hotelSegment.HotelName = m.Groups["hotel_name"].Value;
					hotelSegment.Address.Add(m.Groups["address_1"].Value);
					hotelSegment.Address.Add(m.Groups["address_2"].Value);
					hotelSegment.City = m.Groups["city"].Value;
					hotelSegment.Region = m.Groups["region"].Value;
					hotelSegment.Country = m.Groups["country"].Value;
					hotelSegment.PostCode = m.Groups["postcode"].Value;
				}
				catch (Exception)
				{
					// This error reaches ReadHHLSegment, which wraps it again with the HHL prefix.
					throw new Exception($"Error parsing HHL Section Regex:{Environment.NewLine}{line}");
				}

				try
				{
					// With no pax_nbr group the PaxRef becomes an empty string, not "0".
					segment.PaxRef = m.Groups["pax_nbr"].Value.TrimStart('0');
				}
				catch (Exception)
				{
					segment.PaxRef = "0";
				}

				importer.BookingFile.Segments.Add(segment);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Same mask selection as ParseHHLRegex, but reads only the first address line and also the
		/// confirmation number. Every error is wrapped with the HTLREGEX prefix and the raw line.
		/// </summary>
		private void ReadHTLRegex(string line, FileImporter importer)
		{
			var hotelSegment = new Entities.HotelSegment();
			var segment = new Entities.Segment { SegmentData = hotelSegment, SegmentType = "HTL" };
			try
			{
				Match m = null;
				foreach (var mask in (ApplicationConfiguration.GDSConfig as AmadeusSettings).HTLMask)
				{
					var regex = new Regex(mask);
					m = regex.Match(line);
					if (m.Success)
					{
						break;
					}
				}

				try
				{
					var readerFunctions = new ReaderFunctions();
					segment.SegmentNbr = Convert.ToInt32(m.Groups["seg_nbr"].Value,
						CultureInfo.InvariantCulture);
					segment.Supplier = new Entities.Supplier { SupplierCode = m.Groups["chain_code"].Value };
					segment.Status = m.Groups["status"].Value;
					hotelSegment.NbrRooms = Convert.ToInt32(m.Groups["nbr_rooms"].Value,
						CultureInfo.InvariantCulture);

					segment.StartDateTimeLocal =
						readerFunctions.ParseFileDate(
							importer.BookingFile.FileData.Attrs.CreateDate, m.Groups["check_in"].Value);

					segment.EndDateTimeLocal =
						readerFunctions.ParseFileDate(
							importer.BookingFile.FileData.Attrs.CreateDate, m.Groups["check_out"].Value);

					segment.StartLocation = new Entities.Location { LocationCode = m.Groups["city_code"].Value };
					hotelSegment.HotelName = m.Groups["hotel_name"].Value;
					try
					{
						hotelSegment.Address.Add(m.Groups["address_1"].Value);
					}
					catch (ArgumentOutOfRangeException)
					{
					}

					try
					{
						hotelSegment.ConfirmationNbr = m.Groups["confirm_nbr"].Value;
					}
					catch (ArgumentOutOfRangeException)
					{
						hotelSegment.ConfirmationNbr = string.Empty;
					}
				}
				catch (Exception)
				{
					throw;
				}

				try
				{
					segment.PaxRef = m.Groups["pax_nbr"].Value.TrimStart('0');
				}
				catch (Exception)
				{
					segment.PaxRef = "0";
				}

				importer.BookingFile.Segments.Add(segment);
			}
			catch (Exception ex)
			{
				throw new Exception($"Error parsing U Section HTLREGEX:{ex.Message} LineData: {line}");
			}
		}
	}
}
