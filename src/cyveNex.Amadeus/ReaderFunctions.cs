/*
 * Shared parsing helpers for the segment readers. They expand segment association lists, read
 * fixed yyMMdd dates, place yearless day-month dates relative to a reference date, and load a
 * comma-separated airline lookup file into a dictionary.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Globalization;

namespace cyveNex.Amadeus
{
    internal class ReaderFunctions
    {
        /// <summary>
        /// Expands a comma list with ranges into integers in order, so 1,3-5 gives 1, 3, 4, 5. A
        /// reversed range such as 5-3 adds nothing, and any non-numeric part throws with the
        /// original text attached.
        /// </summary>
        public ArrayList ProcessAssoc(string SegmentText)
        {
            try
            {
                ArrayList Refs = new ArrayList();
                string[] sText = SegmentText.Split(',');
                foreach (string item in sText)
                {
                    if (item.Contains("-"))
                    {
                        string[] refs = item.Split('-');
                        for (int i = Convert.ToInt32(refs[0], CultureInfo.InvariantCulture);
                             i <= Convert.ToInt32(refs[1], CultureInfo.InvariantCulture);
                             i++)
                        {
                            Refs.Add(i);
                        }
                    }
                    else
                    {
                        Refs.Add(Convert.ToInt32(item, CultureInfo.InvariantCulture));
                    }
                }

                return Refs;
            }
            catch (Exception ex)
            {
                throw new Exception("Error parsing Segment Assoc:" + ex.Message + Environment.NewLine + SegmentText);
            }
        }

        /// <summary>
        /// Accepts exactly six digits as two-digit year, month and day, so 240315 becomes 15 Mar
        /// 2024; any other shape throws.
        /// </summary>
        public DateTime ParseFullDate(String fileDate)
        {
            try
            {
                const string format = "yyMMdd";
                IFormatProvider provider = new CultureInfo("en-GB", true);
                return DateTime.ParseExact(fileDate, format, provider);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Treats the date as on or after createDate. With createDate 20 Nov 2023, 12JAN first
        /// parses as 12 Jan 2023 and is moved to 12 Jan 2024, while a date equal to createDate is
        /// kept.
        /// </summary>
        public DateTime ParseFileDate(DateTime createDate, string dateData)
        {
            try
            {
                // Firstly work out the current year. This will parsed along with the Day and Month
                int currentYear = createDate.Year;
                var returnDateTime = DateTime.Parse(dateData + currentYear.ToString(CultureInfo.InvariantCulture),
                    CultureInfo.InvariantCulture);
                // If the Parsed date is before the CreateDate we assume is next year.
                if (returnDateTime < createDate)
                {
                    returnDateTime = returnDateTime.AddYears(1);
                }

                return returnDateTime;
            }
            catch (Exception)
            {
                throw new Exception("Error parsing Date Section:" + Environment.NewLine + dateData);
            }
        }

        /// <summary>
        /// Each line splits on commas into a trimmed key and value. Lines without a comma, or with
        /// a key already seen, are skipped, so the first entry for a key wins and fields after the
        /// second are ignored. Errors reading the file itself reach the caller.
        /// </summary>
        public Dictionary<String, String> ReadAirlineLookupFile(string fileName)
        {
            Dictionary<String, String> retList = new Dictionary<String, String>();
            try
            {
                var fileData = File.ReadAllLines(fileName);
                foreach (string s in fileData)
                {
                    try
                    {
                        var lineData = s.Split(',');
                        retList.Add(lineData[0].Trim(), lineData[1].Trim());
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return retList;
        }
    }
}
