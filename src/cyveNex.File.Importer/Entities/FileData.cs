/*
 * Header data for one booking file: identifiers, string properties and an attributes object. The
 * attributes hold dates, segment counts, custom fields and version strings.
 * BookingFile.CalculateDateLimits writes the first and last segment times here.
 */
using System;
using System.Collections.Generic;
using cyveNex.Settings;

namespace cyveNex.Entities
{
    [Serializable]
    public class FileData
    {
        public string FileReference { get; set; }

        public string ClientCode { get; set; } = string.Empty;

        public string Locator { get; set; }

        public string Version { get; set; }

        public string AgencyOfficeId { get; set; }

        public string GDS { get; set; }

        /// <summary>
        /// Created up front so BookingFile.CalculateDateLimits can write into it without a null
        /// check, unless a caller replaces it with null.
        /// </summary>
        public FileDataAttrs Attrs { get; set; } = new FileDataAttrs();

        public Dictionary<string, string> Props { get; set; } = new Dictionary<string, string>();
    }

    [Serializable]
    public class FileDataAttrs
    {
        public DateTime CreateDate { get; set; }

        public DateTime ChangeDate { get; set; }

        public DateTime FileDate { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// Set by BookingFile.CalculateDateLimits to the earliest segment start, or to CreateDate
        /// when there are no segments.
        /// </summary>
        public DateTime FirstSegmentDateTime { get; set; }

        /// <summary>
        /// Set to the end time of the latest-starting segment, which is not always the latest end,
        /// or to CreateDate.
        /// </summary>
        public DateTime LastSegmentDateTime { get; set; }

        public AirSegment FirstAirSegment { get; set; }

        public int NbrSegments { get; set; }

        /// <summary>
        /// Read from the static configuration on each access and has no setter, so it always
        /// reflects the running importer.
        /// </summary>
        public string ImporterVersion => ApplicationConfiguration.ApplicationVersion;

        public string SchemaVersion { get; set; } = string.Empty;

        /// <summary>
        /// Get-only: callers add entries to this list and cannot replace it.
        /// </summary>
        public List<CustomField> CustomFieldsData { get; } = new List<CustomField>();
    }
}
