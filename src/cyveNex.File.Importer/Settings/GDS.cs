/*
 * Determines the GDS type, file mask and system id, either from a type passed in or from the gds
 * section of the configuration.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using cyveNex.Properties;

namespace cyveNex.Settings {
    /// Reads the gds section from the application configuration
    /// If another GDS is sent in parameters then use that instead
    public class GDS {
        public string GDSType { get; set; }
        public string FileMask { get; set; }
        public string SystemId { get; set; }

        public GDS(string g = null) {
            try {
                if (!string.IsNullOrEmpty(g)) {
                    // A passed type skips the section entirely, so FileMask and SystemId stay
                    // null.
                    GDSType = g;
                    return;
                } else {
                    GDSType = ApplicationConfiguration.ConfigParser.GetValue("gds", "Type", string.Empty).Trim();
                    // Defaults to *.*, is upper-cased and loses any trailing backslashes.
                    FileMask = ApplicationConfiguration.ConfigParser.GetValue("gds", "FileMask", "*.*").TrimEnd('\\').ToUpper(CultureInfo.InvariantCulture);
                    SystemId = ApplicationConfiguration.ConfigParser.GetValue("gds", "SystemId", string.Empty).Trim();
                }


            } catch (Exception e) {
                Trace.WriteLine(e.Message);
                // The original message goes only to the trace; callers get the resource error
                // text.
                throw new Exception(Resources.ERRORGDSSETTING);
            }
        }
    }
}
