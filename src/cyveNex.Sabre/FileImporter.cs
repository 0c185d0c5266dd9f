/*
 * Imports a Sabre interface file into a Transaction holding one BookingFile. ImportFile loads
 * every line and lets ParseHeader validate the first line and move Counter to the first M1 line.
 * It then walks the lines with Counter, dispatching on their two-character prefix. Counter is the
 * shared cursor: section parsers read Lines[Counter] and may advance it, and the loop adds one
 * after each. Segment errors are collected as transaction warnings instead of stopping the import.
 */
using cyveNex.Entities;
using cyveNex.Entities.Interfaces;
using cyveNex.Sabre.Properties;
using cyveNex.Settings;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace cyveNex.Sabre
{
    public class FileImporter : IFileImporter
    {
        public FileImporter()
        {
        }

        /// <summary>
        /// This flag and DoLocationLookup are only copied onto the Transaction that ImportFile
        /// creates.
        /// </summary>
        public bool DoConvert2Utc { get; set; } = false;

        /// <summary>
        /// Lines, M9Lines and Counter are per-import state reset at the start of ImportFile, so one
        /// instance must not run two imports at once.
        /// </summary>
        public List<string> Lines { get; } = new List<string>();
        public bool DoLocationLookup { get; set; } = true;
        /// <summary>
        /// M9 lines are collected verbatim and not parsed in this class.
        /// </summary>
        public List<string> M9Lines { get; } = new List<string>();
        public int Counter { get; set; } = 0;

        public Transaction ImportFile(FileInfo fileInfo)
        {
            var transaction = new Transaction
            {
                FileInfo = fileInfo,
                DoLocationLookup = DoLocationLookup,
                DoConvert2Utc = DoConvert2Utc
            };

            try
            {
                // Replaces the global GDSConfig with fresh Sabre settings. The segment readers
                // cast it to SabreSettings to get their mask lists, so this must happen before any
                // M3 line is read.
                ApplicationConfiguration.GDSConfig = new Settings.SabreSettings();
                Lines.Clear();
                M9Lines.Clear();
                Counter = 0;
                Lines.AddRange(File.ReadAllLines(fileInfo.FullName));

                var bf = ParseHeader(fileInfo);
                // A header that fails the pattern or has an unlisted transaction type yields a
                // transaction with no booking files instead of an error.
                if (bf == null) return transaction;
                bf.FileData.Attrs.FileName = fileInfo.FullName;
                bf.FileData.FileReference = bf.FileData.GDS + "-" + bf.FileData.Locator;

                // Starts at the first M1 line found by ParseHeader, so lines between the header
                // and it are never dispatched.
                while (Counter <= Lines.Count - 1)
                {
                    string line_parser;
                    try
                    {
                        // Lines shorter than two characters make Substring throw and are skipped.
                        line_parser = Lines[Counter].Substring(0, 2);
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        Counter += 1;
                        continue;
                    }
                    switch (line_parser)
                    {
                        case "M1":
                            // On a match this advances Counter by five, so with the +1 below each
                            // passenger takes six lines.
                            ParseM1Section(bf);
                            break;

                        case "M3":
                            ParseM3Section(bf, transaction);
                            break;

                        case "M9":
                            M9Lines.Add(Lines[Counter]);
                            break;

                        case "MF":
                            // The email goes only to passengers already read, so M1 lines must
                            // come before the MF line.
                            ParseMFLine(Lines[Counter], bf);
                            break;

                        default:
                            break;
                    }
                    Counter += 1;
                }

                transaction.BookingFiles.Add(bf);
                Trace.WriteLine($"Locator: {bf.FileData.Locator}");
                return transaction;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Expects the header on Lines[0]. An empty file makes that index throw, which surfaces as
        /// "Error parsing Header".
        /// </summary>
        private BookingFile ParseHeader(FileInfo fileInfo)
        {
            try
            {
                Match m = Regex.Match(Lines[0], Properties.Settings.Default.HEADERREGEX);
                var rf = new ReaderFunctions();
                var bf = new BookingFile();
                var validTypes = Properties.Settings.Default.TRANSTYPES;

                if (!m.Success || !validTypes.Contains(m.Groups["trans_type"].Value))
                {
                    Trace.WriteLine("Header not DIT format!!");
                    return null;
                }

                bf.FileData.GDS = "1S";
                bf.FileData.Attrs.SchemaVersion = m.Groups["ver"].Value.Trim();
                bf.FileData.AgencyOfficeId = bf.FileData.GDS + "-" + m.Groups["pcc"].Value.Trim();
                bf.FileData.Locator = m.Groups["locator"].Value.Trim();
                // Header dates carry no year, so ParseFileDateTime searches backward from the file
                // system creation year for a date that parses.
                bf.FileData.Attrs.FileDate = rf.ParseFileDateTime(m.Groups["file_date"].Value.Trim(), m.Groups["file_time"].Value.Trim(), fileInfo);
                bf.FileData.Attrs.ChangeDate = bf.FileData.Attrs.FileDate;
                bf.FileData.Attrs.CreateDate = rf.ParseFileDateTime(m.Groups["create_date"].Value.Trim(), m.Groups["create_time"].Value.Trim(), fileInfo);
                // Version is the creation timestamp as digits, e.g. 5 Mar 2024 14:30:00 gives
                // "20240305143000".
                bf.FileData.Version = bf.FileData.Attrs.CreateDate.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);

                string branch = m.Groups["branch"].Value.TrimStart('0');
                string cust_nbr = m.Groups["customer_nbr"].Value.TrimStart('0');
                // Leading zeros are stripped from each part before joining: branch "012" and
                // number "0004567" give "124567".
                bf.FileData.ClientCode = (branch + cust_nbr).Trim();

                // Scans forward from the line after the header; Counter is still 0 here because
                // ImportFile reset it. Reaching the end without an M1 line is an error.
                var c = Counter;
                do
                {
                    c += 1;
                    if (c >= Lines.Count) throw new Exception("Could not find end of header!");
                }
                while (Lines[c].StartsWith("M1", StringComparison.InvariantCultureIgnoreCase) == false);

                Counter = c;
                return bf;
            }
            catch (Exception exc)
            {
                throw new Exception("Error parsing Header: " + exc.Message);
            }
        }

        private void ParseM1Section(BookingFile bf)
        {
            try
            {
                Match m = Regex.Match(Lines[Counter], Properties.Settings.Default.M1REGEX);

                // An unmatched M1 line adds no passenger and does not skip the lines that follow
                // it.
                if (!m.Success)
                {
                    return;
                }

                // The name is LAST/FIRST: "SMITH/JOHN MR" gives last name SMITH and first name
                // "JOHN MR". With no slash, the first name is empty.
                var names = m.Groups["name"].Value.Trim().Split('/');

                var pax = new Passenger
                {
                    PaxRef = m.Groups["pax_nbr"].Value.Trim(),
                    LastName = names[0],
                    FirstName = names.Length > 1 ? names[1] : string.Empty,
                    PaxData = new PassengerData()
                };
                bf.Passengers.Add(pax);

                Counter += 5;//pax is always 6 lines
            }
            catch (Exception exc)
            {
                throw new Exception("Error parsing Pax " + exc.Message);
            }
        }

        private void ParseM3Section(BookingFile bf, Transaction transaction)
        {
            try
            {
                // A line that fails the general M3 pattern yields empty groups and falls to the
                // default branch, so it is ignored.
                Match m = Regex.Match(Lines[Counter], Properties.Settings.Default.M3REGEX);

                var product_code = m.Groups["product_code"].ToString();
                var second_pc = m.Groups["second_pc"].ToString();

                // Code 1 goes to the air reader, 3 to hotel, A to car and 8 to passive air. Each
                // reader's exception becomes a warning, so one bad segment does not stop the file.
                switch (product_code)
                {
                    case "1":
                        try { bf.Segments.Add(AirSegmentReader.Read(Lines[Counter], bf)); }
                        catch (Exception exc) { transaction.ParseWarnings.Add(exc.Message); }
                        break;

                    case "3":
                        try { HotelSegmentReader.Read(Lines[Counter], second_pc, bf); }
                        catch (Exception exc) { transaction.ParseWarnings.Add(exc.Message); }
                        break;

                    case "A":
                        try { CarSegmentReader.Read(Lines[Counter], bf); }
                        catch (Exception exc) { transaction.ParseWarnings.Add(exc.Message); }
                        break;

                    case "8":
                        try { AirSegmentReader.ReadPassive(Lines[Counter], bf); }
                        catch (Exception exc) { transaction.ParseWarnings.Add(exc.Message); }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception exc)
            {
                transaction.ParseWarnings.Add("Error parsing M3 " + exc.Message);
            }
        }

        private void ParseMFLine(string line, BookingFile bf)
        {
            Match m = Regex.Match(line, Properties.Settings.Default.MFREGEX);
            if (!m.Success)
            {
                return;
            }

            string email = m.Groups["localpart"].Value.Trim() + "@" + m.Groups["domain"].Value.Trim();

            foreach (var p in bf.Passengers)
            {
                p.PaxData.EmailAddress.Add(email);
            }
        }
    }
}
