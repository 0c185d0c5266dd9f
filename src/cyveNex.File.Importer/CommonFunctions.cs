/*
 * Parses small text fields: number lists with ranges, dates in fixed or given formats, dates
 * missing their year, and a comma-separated code lookup file. The methods share no state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace cyveNex {
    public class CommonFunctions {
        /// <summary>
        /// Expands items that are single numbers or inclusive ranges, so "1,3-5" gives 1, 3, 4, 5
        /// and "5-3" adds nothing. Null or empty input returns null, and any parse failure is
        /// rethrown with the input text attached.
        /// </summary>
        public ArrayList ProcessAssoc(string text) {
            try {
                if (string.IsNullOrEmpty(text)) {
                    return null;
                }
                var ret = new ArrayList();
                var assocArray = text.Split(',');
                foreach (var assoc in assocArray) {
                    if (assoc.Contains("-")) {
                        var dash = assoc.Split('-');
                        for (var ll = Convert.ToInt32(dash[0], CultureInfo.InvariantCulture); ll <= Convert.ToInt32(dash[1], CultureInfo.InvariantCulture); ll++) {
                            ret.Add(ll);
                        }
                    } else {
                        ret.Add(Convert.ToInt32(assoc, CultureInfo.InvariantCulture));
                    }
                }

                return ret;
            } catch (Exception e) {
                throw new Exception("Error parsing Segment Assoc:" + e.Message + Environment.NewLine + text);
            }
        }

        public DateTime ParseFullDate(string FileData) {
            try {
                var format = "yyMMdd";
                var enUk = new CultureInfo("en-GB", true);
                return DateTime.ParseExact(FileData, format, enUk);
            } catch (Exception) {
                throw;
            }
        }

        /// <summary>
        /// Never throws: text that does not match the format yields DateTime.MinValue.
        /// </summary>
        public DateTime ParseFormattedDate(string inDate, string format) {
            DateTime.TryParseExact(inDate, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var convertedDate);
            return convertedDate;
        }

        public DateTime ParseFileDate(DateTime createDate, string dateData) {
            try {
                var newDate = DateTime.Parse(dateData + createDate.Year.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                // Appending createDate's year can put the date before the file was created. Such a
                // date is moved a year on, so a January day in a file created in November lands in
                // the next year.
                if (newDate < createDate) {
                    newDate = newDate.AddYears(1);
                }

                return newDate;
            } catch (Exception) {
                throw new Exception("Error parsing Date Section:" + Environment.NewLine + dateData);
            }
        }

        public Dictionary<string,string> ReadAirlineLookupFile(string fileName) {
            var ret = new Dictionary<string, string>();
            try {
                var data = File.ReadAllLines(fileName);
                foreach (var line in data) {
                    try {
                        // Lines with fewer than two fields, or with a key already present, throw
                        // here and are skipped, so the first line for a key wins.
                        var values = line.Split(',');
                        ret.Add(values[0].Trim(), values[1].Trim());
                    } catch (Exception) {
                    }
                }
            } catch (Exception) {
                throw;
            }

            return ret;
        }
    }
}
