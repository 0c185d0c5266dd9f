/*
 * Reads an Amadeus-style text file line by line into one BookingFile wrapped in a Transaction.
 * ImportFile resets the importer's shared state and lets ParseHeader read the first four lines. It
 * then sends each later line to a section parser chosen by its two- or three-character prefix. RM*
 * lines are only collected during that pass and parsed once every line has been read, so
 * passengers and segments already exist when remarks are applied. Configured plugins then see the
 * finished booking file and the raw lines. Hotel and air readers receive this importer and write
 * into its BookingFile.
 */
using cyveNex.Entities;
using cyveNex.Entities.Interfaces;
using cyveNex.Settings;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace cyveNex.Amadeus
{
    public class FileImporter : IFileImporter
	{
		/// <summary>
		/// Raw lines of the current file; cleared at the start of every import and also handed to
		/// the plugins.
		/// </summary>
		public List<string> FileData { get; } = new List<string>();

		/// <summary>
		/// RM* lines kept back until the main loop ends, so ParseRM can look up passengers and
		/// segments that appear later in the file.
		/// </summary>
		public List<string> RMs { get; } = new List<string>();

		public string AirOpt { get; set; }

		public BookingFile BookingFile { get; set; }

		/// <summary>
		/// Index of the line being dispatched, set before each line so that readers holding this
		/// importer can see it.
		/// </summary>
		public int Counter { get; set; }

		public Transaction ImportFile(FileInfo fileInfo)
		{
			// Each call starts a fresh BookingFile and replaces the global GDS settings with
			// Amadeus settings, which the section parsers cast back to AmadeusSettings.
			BookingFile = new BookingFile();
			BookingFile.FileData.GDS = "1A";
			ApplicationConfiguration.GDSConfig = new AmadeusSettings();

			var transaction = new Transaction
			{
				FileInfo = fileInfo,
				DoLocationLookup = true,
				DoConvert2Utc = false
			};
			BookingFile.FileData.Attrs.FileName = fileInfo.FullName;
			FileData.Clear();
			RMs.Clear();
			AirOpt = null;
			FileData.AddRange(File.ReadAllLines(fileInfo.FullName));

			ParseHeader(transaction);

			for (var i = 4; i <= FileData.Count - 1; i++)
			{
				Counter = i;
				if (FileData[i].Equals(ApplicationConfiguration.Directories.ExportTag,
					StringComparison.InvariantCulture))
				{
					Trace.WriteLine($"Export Tag Found: {FileData[i]}");
					transaction.HasExportTag = true;
				}
				else
				{
					// Non-itinerary files (Air or Void) return the header-only booking file at the
					// first body line that is not the export tag, unless AirOpt is "BT". No
					// plugins run on that path.
					if (transaction.FileType !=
						FileType.Itinerary &&
						!string.Equals(AirOpt, "BT", StringComparison.InvariantCulture))
					{
						transaction.BookingFiles.Add(BookingFile);
						return transaction;
					}

					try
					{
						string sectionCode;
						try
						{
							sectionCode = FileData[i].Substring(0, 2);
						}
						catch (ArgumentOutOfRangeException)
						{
							// Lines shorter than two characters have no prefix and are skipped.
							continue;
						}

						// The two-character prefixes never overlap the three-character ones below,
						// so a line is handled by at most one switch.
						switch (sectionCode)
						{
							case "B-":
								ParseBSection(FileData[i].Substring(2), transaction);
								break;

							case "D-":
								ParseDSection(FileData[i].Substring(2));
								break;

							case "H-":
								ParseHSection(FileData[i], transaction, this);
								break;

							case "U-":
								ParseUSection(FileData[i], transaction, this);
								break;

							case "I-":
								ParseISection(FileData[i].Substring(2));
								break;
						}

						try
						{
							if (FileData[i].Length < 3)
							{
								continue;
							}

							// Second dispatch on three characters; "AIT" sets the client code and
							// "RM*" lines are only queued here.
							sectionCode = FileData[i].Substring(0, 3);
						}
						catch (Exception)
						{
							continue;
						}

						switch (sectionCode)
						{
							case "AIT":
								ParseAIT(FileData[i]);
								break;

							case "RM*":
								RMs.Add(FileData[i]);
								break;
						}
					}
					catch (Exception)
					{
						throw;
					}
				}
			}

			// Remarks run after the main loop, so the airline override only touches segments that
			// are already built and ECD data can reach passengers from I- lines anywhere in the
			// file.
			foreach (var rm in RMs)
			{
				ParseRM(rm);
			}

			Trace.WriteLine("Processing BookingFile Plugins... ");
			foreach (var plugin in ApplicationConfiguration.BookingFilePlugins)
			{
				plugin.Process(transaction, BookingFile, FileData);
			}

			transaction.BookingFiles.Add(BookingFile);
			Trace.WriteLine("Locator: " + BookingFile.FileData.Locator);

			return transaction;
		}

		/// <summary>
		/// Needs at least five lines. Any failure, including a short field or a missing ';' column,
		/// is rethrown as a header error that keeps only the inner message.
		/// </summary>
		private void ParseHeader(Transaction transaction)
		{
			try
			{
				if (FileData.Count < 5)
				{
					throw new Exception("Header too short!");
				}

				// This reference is replaced below by "1A" plus the locator.
				BookingFile.FileData.FileReference = FileData[1].Substring(6, 8);
				BookingFile.FileData.Attrs.SchemaVersion = FileData[0].Substring(7, 3);

				try
				{
					if (FileData[0].Split(';').Length > 1 && (FileData[0].Split(';')[1].Equals("IM", StringComparison.InvariantCulture) || FileData[0].Split(';')[1].Equals("O", StringComparison.InvariantCulture)))
					{
						transaction.FileType = FileType.Itinerary;
					}
					else
					{
						transaction.FileType = FileType.Air;
						BookingFile.AirTicketHistory = true;
					}

					if (FileData[0].Split(';').Length > 1)
					{
						AirOpt = FileData[0].Split(';')[1].Trim();
					}

					BookingFile.FileData.Version = FileData[1].Substring(6, 8);
				}
				catch (Exception)
				{
					transaction.FileType = FileType.Itinerary;
				}

				try
				{
					if (FileData.Count > 1 && FileData[1].Length >= 18 && FileData[1].Substring(14, 4).Equals("VOID", StringComparison.InvariantCulture))
					{
						transaction.FileType = FileType.Void;
					}
				}
				catch (Exception)
				{
				}

				BookingFile.FileData.Locator = FileData[3].Substring(6, 6);
				BookingFile.FileData.FileReference = "1A" + BookingFile.FileData.Locator;

				var l = FileData[3].Split(';');

				BookingFile.FileData.AgencyOfficeId = $"{BookingFile.FileData.GDS}-{l[6]}";

				if (string.IsNullOrEmpty(l[6]))
				{
					BookingFile.FileData.AgencyOfficeId = $"{BookingFile.FileData.GDS}-{l[8]}";
				}
			}
			catch (Exception ex)
			{
				throw new Exception($"Error parsing Header: {ex.Message}");
			}
		}

		/// <summary>
		/// Void files are skipped. Otherwise the transaction is flagged for export when any
		/// '/'-separated item equals one of the configured export commands.
		/// </summary>
		private void ParseBSection(string lineData, Transaction transaction)
		{
			try
			{
				if (transaction.FileType == FileType.Void)
				{
					return;
				}

				var bSection = lineData.Split('/');
				foreach (var item in bSection)
				{
					if (ApplicationConfiguration.GDSConfig != null && (ApplicationConfiguration.GDSConfig as AmadeusSettings).ExportCommands.Contains(item))
					{
						Trace.WriteLine("ExportCommands: True");
						transaction.ExportCommand = true;
					}
				}
			}
			catch (Exception)
			{
				throw new Exception($"Error parsing B Section:{Environment.NewLine}{lineData}");
			}
		}

		/// <summary>
		/// Fills the create, change and file dates from the first three ';' fields. The hotel
		/// readers use CreateDate as the reference date for their short segment dates, so this line
		/// has to come before the U- lines.
		/// </summary>
		private void ParseDSection(string lineData)
		{
			try
			{
				var readerFunctions = new ReaderFunctions();
				var l = lineData.Split(';');
				BookingFile.FileData.Attrs.CreateDate = readerFunctions.ParseFullDate(l[0]);
				BookingFile.FileData.Attrs.ChangeDate = readerFunctions.ParseFullDate(l[1]);
				BookingFile.FileData.Attrs.FileDate = readerFunctions.ParseFullDate(l[2]);
			}
			catch (Exception)
			{
				throw new Exception($"Error parsing D Section:{Environment.NewLine}{lineData}");
			}
		}

		/// <summary>
		/// The AIT client code is ignored when a ClientCodeMask is set, because ParseRM takes the
		/// code from remarks in that case. Otherwise the code is the first ';' field after the
		/// first five characters.
		/// </summary>
		private void ParseAIT(string lineData)
		{
			try
			{
				if (ApplicationConfiguration.GDSConfig != null &&
					!string.IsNullOrEmpty((ApplicationConfiguration.GDSConfig as AmadeusSettings).ClientCodeMask))
				{
					return;
				}

				var x = lineData.Substring(5).Split(';');
				BookingFile.FileData.ClientCode = x[0];
			}
			catch (Exception)
			{
				throw new Exception($"Error parsing AIT Section:{Environment.NewLine}{lineData}");
			}
		}

		/// <summary>
		/// Lines with "VOID" in ';' field 5 are dropped; all others are read as unticketed air
		/// segments.
		/// </summary>
		private void ParseHSection(string lineData, Transaction transaction, FileImporter importer)
		{
			try
			{
				if (lineData.Split(';')[5].Trim().Equals("VOID", StringComparison.InvariantCulture))
				{
					return;
				}

				new AirSegments().ReadUnticketedAirSegment(lineData,
					transaction, importer);
			}
			catch (Exception ex)
			{
				throw new Exception($"Error parsing H Section:{ex.Message}{Environment.NewLine}{lineData}");
			}
		}

		private void ParseUSection(string lineData, Transaction transaction, FileImporter importer)
		{
			try
			{
				var lineSplit = lineData.Split(';');
				if (lineSplit[5].Trim().Equals("VOID", StringComparison.InvariantCulture))
				{
					return;
				}

				// A ';' field 1 of exactly seven characters marks an air segment. Any other length
				// is routed by its characters 3–5, and unknown codes are ignored.
				if (lineSplit[1].Length != 7)
				{
					try
					{
						switch (lineSplit[1].Substring(3, 3))
						{
							case "HTL":
								if (ApplicationConfiguration.Options.HotelData)
								{
									new HotelSegments().ReadHTLSegment(lineData, this);
								}

								break;

							case "HHL":
								if (ApplicationConfiguration.Options.HotelData)
								{
									new HotelSegments().ReadHHLSegment(lineData, this);
								}

								break;

							case "CAR":
								if (ApplicationConfiguration.Options.CarData)
								{
									new CarSegments().ReadCARSegment(lineData, this);
								}

								break;

							case "CCR":
								if (ApplicationConfiguration.Options.CarData)
								{
									new CarSegments().ReadCCRSegment(lineData, this);
								}

								break;
						}
					}
					catch (Exception e)
					{
						// Hotel and car failures, including a field 1 too short for Substring,
						// become warnings, so one bad segment does not abort the import.
						transaction.ParseWarnings.Add(e.Message);
					}
				}
				else
				{
					new AirSegments().ReadUnticketedAirSegment(lineData,
						transaction, importer);
				}
			}
			catch (Exception ex)
			{
				throw new Exception($"Error parsing U Section:{ex.Message}{Environment.NewLine}{lineData}");
			}
		}

		/// <summary>
		/// GRP lines are skipped. For other lines, ';' field 1 holds a two-digit passenger number,
		/// then "LAST/FIRST(...)". For example, "01LAST/FIRST(X)" gives PaxRef "1", LastName "LAST"
		/// and FirstName "FIRST".
		/// </summary>
		private void ParseISection(string lineData)
		{
			try
			{
				if (lineData.StartsWith("GRP", StringComparison.InvariantCulture))
				{
					return;
				}

				var lineSplit = lineData.Split(';');
				var nameSplit = lineSplit[1].Substring(2).Split('/');
				var firstNameSplit = nameSplit[1].Split('(');
				var paxData = new PassengerData();
				var pax = new Passenger
				{
					PaxRef = lineSplit[1].Substring(0, 2).TrimStart('0'),
					LastName = nameSplit[0],
					FirstName = firstNameSplit[0],
					PaxData = paxData
				};

				try
				{
					// Field 3 after its first two characters holds '/'-separated contact items
					// such as "E-value". The split stops at the first '-' so values may contain
					// hyphens, and items shorter than three characters are ignored.
					foreach (var splitBit in lineSplit[3].Substring(2).Split('/'))
					{
						if (splitBit.Length >= 3)
						{
							var lineBits = splitBit.Split(new[] { '-' }, 2);
							if (lineBits.Length >= 2)
							{
								switch (lineBits[0])
								{
									case "E":
										if (ApplicationConfiguration.Options.EmailAddressImportBlacklist.Contains(lineBits[1]))
										{
											// Blacklisted e-mail addresses are skipped, but the
											// rest of the contact items are still read.
											continue;
										}
										paxData.EmailAddress.Add(lineBits[1]);
										break;

									case "W":
										paxData.BusinessPhone.Add(lineBits[1]);
										break;

									case "M":
										paxData.MobilePhone.Add(lineBits[1]);
										break;
								}
							}
						}
					}
				}
				catch (Exception)
				{
				}

				// When a PaxRef repeats, the first passenger is kept and the later line is
				// discarded, including its contacts.
				if (!BookingFile.Passengers.Any(x => x.PaxRef == pax.PaxRef))
				{
					BookingFile.Passengers.Add(pax);
				}
			}
			catch (Exception)
			{
				throw new Exception($"Error parsing I Section:{Environment.NewLine}{lineData}");
			}
		}

		/// <summary>
		/// Remark handling runs three independent checks on every RM line: client code, airline
		/// override and ECD contact data. A "RM*CLIENTCODE/" match is applied first, and a
		/// configured ClientCodeMask match (group "client_code") overrides it on the same line.
		/// </summary>
		private void ParseRM(string lineData)
		{
			var clientCodeMatch = Regex.Match(lineData, @"^RM\*CLIENTCODE/(?<code>.*)");
			if (clientCodeMatch.Success)
			{
				BookingFile.FileData.ClientCode = clientCodeMatch.Groups["code"].Value;
			}

			// Amadeus Client Code Mask
			if (ApplicationConfiguration.GDSConfig != null &&
				!string.IsNullOrEmpty((ApplicationConfiguration.GDSConfig as AmadeusSettings).ClientCodeMask))
			{
				var regex = new Regex((ApplicationConfiguration.GDSConfig as AmadeusSettings).ClientCodeMask);
				clientCodeMatch = regex.Match(lineData);
				if (clientCodeMatch.Success)
				{
					BookingFile.FileData.ClientCode = clientCodeMatch.Groups["client_code"].Value;
				}
			}


			if (!string.IsNullOrEmpty(ApplicationConfiguration.Options.AirlineOverrideRegex))
			{
				var airlineRegex = new Regex(ApplicationConfiguration.Options.AirlineOverrideRegex);
				var airlineMatch = airlineRegex.Match(lineData);
				if (airlineMatch.Success)
				{
					var airlineCode = airlineMatch.Groups["airline_code"].Value;
					// Only air segments with the supplier code ZZ or YY are overwritten. The
					// "airline_code" group value is mapped through the lookup data when a lookup
					// file is configured and the code has an entry; otherwise it is used as it
					// stands.
					foreach (var segment in BookingFile.Segments.Where(x => x.SegmentData.GetType() == typeof(AirSegment) && (x.Supplier.SupplierCode == "ZZ" || x.Supplier.SupplierCode == "YY")))
					{
						if (!string.IsNullOrEmpty(ApplicationConfiguration.Options.AirlineOverrideLookupFile))
						{
							if (ApplicationConfiguration.Options.AirlineLookupData.Any(o => o.Key == airlineCode))
							{
								segment.Supplier = new Supplier { SupplierCode = ApplicationConfiguration.Options.AirlineLookupData.First(o => o.Key == airlineCode).Value };
							}
							else
							{
								segment.Supplier = new Supplier { SupplierCode = airlineCode };
							}
						}
						else
						{
							segment.Supplier = new Supplier { SupplierCode = airlineCode };
						}
					}
				}				
			}

			var tokens = lineData.Split('/');
			Passenger pax = null;

			try
			{
				// ECD remarks take the form "RM*CYVENEX/ECD/<TYPE>/<value>;<x><pax>"; any other
				// remark stops here.
				if (tokens.Length < 2 ||
					(tokens[0] != "RM*CYVENEX" ||
					 tokens[1] != "ECD"))
				{
					return;
				}
			}
			catch (Exception)
			{
				return;
			}

			var splitLine = lineData.Split(';');
			string paxNbr;

			try
			{
				// The passenger number is ';' field 1 without its first character. When that field
				// is missing the number defaults to "1".
				paxNbr = splitLine[1].Substring(1);
			}
			catch (Exception)
			{
				paxNbr = "1";
			}

			try
			{
				foreach (var passenger in BookingFile.Passengers)
				{
					if (passenger.PaxRef == paxNbr)
					{
						pax = passenger;
					}
				}

				if (pax == null)
				{
					// An unmatched number falls back to the first passenger. Any error is
					// swallowed, such as an empty passenger list or a missing fourth token.
					pax = BookingFile.Passengers[0];
				}

				var l = tokens[3].Split(';');
				switch (tokens[2])
				{
					case "MOBILE":
						pax.PaxData.MobilePhone.Add(l[0]);
						break;

					case "CONTACT":
						pax.PaxData.ECDContact = l[0];
						break;

					case "PHONE":
						pax.PaxData.ECDPhone = l[0];
						break;
				}
			}
			catch
			{
			}
		}
    }
}
