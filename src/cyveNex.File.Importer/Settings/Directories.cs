/*
 * Reads folder locations and file-naming options from the directories section, and export paths
 * from the export section when that section exists, as the object is constructed. Any read error
 * is rethrown as one exception naming the directories settings.
 */
using System;

namespace cyveNex.Settings {
    public class Directories {
        public string FileLocation { get; set; }
        public string ProcessedLocation { get; set; }
        public string FileCopyLocation { get; set; }
        public string ErrorLocation { get; set; }
        public string VoidLocation { get; set; }
        public bool MonthFolders { get; set; }
        public bool PrefixDateOnFileName { get; set; }
        public string ExportLocation { get; set; }
        public string ExportCopyLocation { get; set; }
        public string ExportTag { get; set; }

        public Directories() {
            try {
                // Trailing backslashes are removed, so Files\ becomes Files; VoidLocation and
                // ExportTag are kept as written.
                FileLocation = ApplicationConfiguration.ConfigParser.GetValue("directories", "FileLocation", string.Empty).TrimEnd('\\');
                ProcessedLocation = ApplicationConfiguration.ConfigParser.GetValue("directories", "ProcessedLocation", string.Empty).TrimEnd('\\');
                ErrorLocation = ApplicationConfiguration.ConfigParser.GetValue("directories", "ErrorLocation", string.Empty).TrimEnd('\\');
                PrefixDateOnFileName = ApplicationConfiguration.ConfigParser.GetValue("directories", "PrefixDateOnFileName", false);
                FileCopyLocation = ApplicationConfiguration.ConfigParser.GetValue("directories", "FileCopyLocation", string.Empty).TrimEnd('\\');
                // MonthFolders and PrefixDateOnFileName default to false when their keys are
                // absent.
                MonthFolders = ApplicationConfiguration.ConfigParser.GetValue("directories", "MonthFolders", false);
                VoidLocation = ApplicationConfiguration.ConfigParser.GetValue("directories", "VoidLocation", string.Empty);

                //If we are sending to an Export..
                if (ApplicationConfiguration.ConfigParser["export"] != null) {
                    // Without an export section, the three export properties stay null rather than
                    // empty.
                    ExportLocation = ApplicationConfiguration.ConfigParser.GetValue("export", "ExportLocation", string.Empty).TrimEnd('\\');
                    ExportTag = ApplicationConfiguration.ConfigParser.GetValue("export", "ExportTag", string.Empty);
                    ExportCopyLocation = ApplicationConfiguration.ConfigParser.GetValue("export", "ExportCopyLocation", string.Empty).TrimEnd('\\');
                }
            } catch (Exception e) {
                throw new Exception("Error reading Directories: " + e.Message);
            }
        }
    }
}
