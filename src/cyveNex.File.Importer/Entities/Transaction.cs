/*
 * Result of importing one file: the booking files produced, the file type, parse warnings and
 * plugin data. It also carries processing flags, which JSON serialization leaves out.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using cyveNex.Settings;

namespace cyveNex.Entities
{
    [Serializable]
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Transaction
    {
        /// <summary>
        /// SystemId is taken from the static GDS configuration at construction, so a later change
        /// to that setting does not alter existing transactions.
        /// </summary>
        public Transaction()
        {
            BookingFiles = new List<BookingFile>();
            SystemId = ApplicationConfiguration.GDS.SystemId;
        }

        public string SystemId { get; set; }

        public List<BookingFile> BookingFiles { get; }

        [JsonIgnore]
        public FileInfo FileInfo { get; set; }

        public FileType FileType { get; set; }

        [JsonIgnore]
        public bool HasExportTag { get; set; }

        [JsonIgnore]
        public bool ExportCommand { get; set; }

        /// <summary>
        /// This is the only processing flag that defaults to true; the others start false.
        /// </summary>
        [JsonIgnore]
        public bool DoConvert2Utc { get; set; } = true;

        [JsonIgnore]
        public bool DoLocationLookup { get; set; }

        public List<string> ParseWarnings { get; } = new List<string>();

        public List<object> PluginData { get; set; }
    }
}
