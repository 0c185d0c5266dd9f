/*
 * Holds date and list helpers shared by the segment readers and FileImporter. The dates handled
 * here carry day and month but no year, so ParseFileDate and ParseDateTime infer the year from an
 * anchor date. ParseFileDateTime applies the same search to header dates, using the file's
 * creation time.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;

namespace cyveNex.Sabre
{
    internal class ReaderFunctions
    {
        /// <summary>
        /// Expands comma-separated numbers and dash ranges: "1,3-5" gives 1, 3, 4, 5. A reversed
        /// range like "5-3" adds nothing, and a non-number throws with the input text appended.
        /// </summary>
        public ArrayList ProcessAssoc(string SegmentText)
        {
            try
            {
                ArrayList alist = new ArrayList();
                string[] segNumGroups = SegmentText.Split(',');

                foreach (string segNumGroup in segNumGroups)
                {
                    if (segNumGroup.Contains("-"))
                    {
                        string[] segRange = segNumGroup.Split('-');
                        for (int valIndex = Convert.ToInt32(segRange[0], CultureInfo.InvariantCulture); valIndex <= Convert.ToInt32(segRange[1], CultureInfo.InvariantCulture); valIndex++)
                        {
                            alist.Add(valIndex);
                        }
                    }
                    else
                    {
                        alist.Add(Convert.ToInt32(segNumGroup, CultureInfo.InvariantCulture));
                    }
                }
                return alist;
            }
            catch (Exception exc)
            {
                throw new Exception("Error parsing Segment Assoc:" + exc.Message + Environment.NewLine + SegmentText);
            }
        }

        public DateTime ParseFullDate(string FileData)
        {
            try
            {
                var formatString = "yyMMdd";
                IFormatProvider provider = new CultureInfo("en-GB", true);
                return DateTime.ParseExact(FileData, formatString, provider);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public DateTime ParseFileDate(DateTime createDate, string dateData)
        {
            try
            {
                int fileYear = createDate.Year;
                // Appends the anchor's year and parses. If the result lands before the anchor's
                // date, it moves one year ahead, e.g. anchor 20 Dec 2023 and "05JAN" give 5 Jan
                // 2024.
                DateTime new_date = DateTime.Parse(dateData + fileYear.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);

                if (new_date < createDate.Date)
                {
                    new_date = new_date.AddYears(1);
                }
                return new_date;
            }
            catch (Exception)
            {
                throw new Exception("Error parsing Date Section:" + Environment.NewLine + dateData);
            }
        }

        /// <summary>
        /// Tries years one at a time, starting at the anchor's year. Forward mode (fileDate false)
        /// climbs to at most eight years on and takes the first date on or after the anchor's date:
        /// anchor 1 Dec 2023 and "15JAN" give 15 Jan 2024. Backward mode takes the first year that
        /// parses and stops above 2000, so "29FEB" with a 2023 anchor gives 2020.
        /// </summary>
        public DateTime ParseDateTime(string dateStr, string timeStr, DateTime dateTime, bool fileDate = false)
        {
            try
            {
                // "2400" is parsed as 00:00 and one day is added, so "10MAR" at 2400 becomes 11
                // Mar 00:00.
                var endOfDay = timeStr.Contains("2400");
                if (endOfDay)
                {
                    timeStr = "0000";
                }

                for (int i = dateTime.Year; i > 2000 && i <= dateTime.Year + 8; i += fileDate ? -1 : 1)
                {
                    // timeStr must hold at least four characters (HHmm). Parsing follows the
                    // current culture, since no provider is passed.
                    if (DateTime.TryParse(dateStr + i.ToString(CultureInfo.InvariantCulture) + " " + timeStr.Substring(0, 2) + ":" + timeStr.Substring(2, 2), out var resultDate)
                        && (fileDate || resultDate.Date >= dateTime.Date))
                    {
                        return endOfDay ? resultDate.AddDays(1) : resultDate;
                    }
                }

                throw new Exception("File Parse Error!!");
            }
            catch
            {
                throw;
            }
        }

        public DateTime ParseFileDateTime(string dateStr, string timeStr, FileInfo fileInfo)
        {
            try
            {
                // Any failure, including no matching year, is replaced by a generic message
                // without the input.
                return ParseDateTime(dateStr, timeStr, fileInfo.CreationTime, true);
            }
            catch
            {
                throw new Exception("File Date Creation Error!!");
            }
        }
    }
}
