/*
 * Loads importer settings from the "options" section of the configuration parser, all inside the
 * constructor. Each property is filled in a fixed order, because some reads depend on earlier
 * ones. The airline lookup file name must be read before the lookup data is loaded. Passive status
 * codes start as GK and AK and are replaced only when configured. Any failure surfaces as a single
 * exception whose message is prefixed with "Error reading Options: ".
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace cyveNex.Settings
{
    public class Options
    {
        /// <summary>
        /// Every value below overwrites the property initializers. The strings from LogLevel,
        /// AirlineOverrideRegex and the reference API keys are trimmed; the two file names are kept
        /// as read.
        /// </summary>
        public Options()
        {
            try
            {
                LogLevel = ApplicationConfiguration.ConfigParser.GetValue("options", "LogLevel", "All").Trim();
                CarData = ApplicationConfiguration.ConfigParser.GetValue("options", "CarData", true);
                HotelData = ApplicationConfiguration.ConfigParser.GetValue("options", "HotelData", true);
                AirlineOverrideRegex = ApplicationConfiguration.ConfigParser.GetValue("options", "AirlineOverrideRegex", string.Empty).Trim();
                AirlineOverrideLookupFile = ApplicationConfiguration.ConfigParser.GetValue("options", "AirlineOverrideLookupFile", string.Empty);
                UseClientCodeBlackList = ApplicationConfiguration.ConfigParser.GetValue("options", "UseClientCodeBlackList", false);
                ReferenceAPICode = ApplicationConfiguration.ConfigParser.GetValue("options", "ReferenceAPICode", string.Empty).Trim();
                ReferenceAPIPath = ApplicationConfiguration.ConfigParser.GetValue("options", "ReferenceAPIPath", "https://api.reference-service.example/v1.0/reference").Trim();
                ProcessingThreads = ApplicationConfiguration.ConfigParser.GetValue("options", "ProcessingThreads", 1, NumberStyles.Number);
                FileDelta = ApplicationConfiguration.ConfigParser.GetValue("options", "FileDelta", 1, NumberStyles.Number);
                TotalRetry = ApplicationConfiguration.ConfigParser.GetValue("options", "TotalRetry", 5, NumberStyles.Number);
                ServiceInterval = ApplicationConfiguration.ConfigParser.GetValue("options", "ServiceInterval", 10000, NumberStyles.Number);
                ServiceRetryInterval = ApplicationConfiguration.ConfigParser.GetValue("options", "ServiceRetryInterval", 3000, NumberStyles.Number);
                DatabaseRetryInterval = ApplicationConfiguration.ConfigParser.GetValue("options", "DatabaseRetryInterval", 30000, NumberStyles.Number);
                ServiceStartDelay = ApplicationConfiguration.ConfigParser.GetValue("options", "ServiceStartDelay", 1000, NumberStyles.Number);
                AccountCodeImportFileName = ApplicationConfiguration.ConfigParser.GetValue("options", "AccountCodeImportFileName", string.Empty);
                // The initial values stay only if AirlinePassiveStatusCodes is absent or empty
                // further down.
                AirPassiveStatusCodes = new List<string> { "GK", "AK" };

                // Depends on AirlineOverrideLookupFile being read above. When no file is named,
                // AirlineLookupData stays null.
                if (!string.IsNullOrEmpty(AirlineOverrideLookupFile)) AirlineLookupData = new CommonFunctions().ReadAirlineLookupFile(AirlineOverrideLookupFile);

                TraceMode = ApplicationConfiguration.ConfigParser.GetValue("options", "TraceMode", false);

                try
                {
                    // Splitting keeps empty parts, so "a@x,b@y" gives two entries, and an empty
                    // value gives a list with one empty string rather than an empty list.
                    var data = ApplicationConfiguration.ConfigParser.GetValue("options", "EmailAddressImportBlacklist", string.Empty);
                    EmailAddressImportBlacklist = new List<string>(data.Split(','));
                }
                catch (Exception)
                {
                    // Reached when the read or the split throws, for instance if the value is
                    // null. The blacklist then becomes null instead of the empty initial list.
                    EmailAddressImportBlacklist = null;
                }

                try
                {
                    // Only the whole value is trimmed before splitting, not each entry. For
                    // example, " GK, HK " becomes "GK" and " HK" with a leading space.
                    if (!string.IsNullOrEmpty(ApplicationConfiguration.ConfigParser.GetValue("options", "AirlinePassiveStatusCodes", null))) 
                    {
                        AirPassiveStatusCodes.Clear();
                        AirPassiveStatusCodes.AddRange(ApplicationConfiguration.ConfigParser.GetValue("options", "AirlinePassiveStatusCodes", null).Trim().Split(','));
                    }
                }
                catch
                {
                    // The inner error passes to the outer handler, which wraps it like any other.
                    throw;
                }
            }
            catch (Exception ex)
            {
                // Only the message of the original exception is carried into the new one.
                throw new Exception("Error reading Options: " + ex.Message);
            }
        }

        public string AirlineOverrideRegex { get; set; }

        public string AirlineOverrideLookupFile { get; set; }

        public bool CarData { get; set; } = true;

        public bool HotelData { get; set; } = true;

        /// <summary>
        /// Null unless a lookup file name is configured.
        /// </summary>
        public Dictionary<string, string> AirlineLookupData { get; }

        /// <summary>
        /// The constructor replaces this initial empty list with the parsed value or null.
        /// </summary>
        public List<string> EmailAddressImportBlacklist { get; } = new List<string>();

        public bool UseClientCodeBlackList { get; set; }

        public string LogLevel { get; set; }

        public int ProcessingThreads { get; set; } = 1;

        public bool TraceMode { get; set; }

        public string ReferenceAPICode { get; set; }

        public string ReferenceAPIPath { get; set; }

        public int FileDelta { get; set; }

        public int TotalRetry { get; set; }

        public int ServiceInterval { get; set; }

        public int ServiceRetryInterval { get; set; }

        public int DatabaseRetryInterval { get; set; }

        public int ServiceStartDelay { get; set; }

        public List<string> AirPassiveStatusCodes { get; }

        /// <summary>
        /// The constructor does not fill this list, so it stays empty until something else adds to
        /// it.
        /// </summary>
        public List<string> AccountCodeImportList { get; set; } = new List<string>();

        public string AccountCodeImportFileName { get; set; }
    }
}
