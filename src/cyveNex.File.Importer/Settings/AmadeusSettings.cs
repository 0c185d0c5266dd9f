/*
 * Holds Amadeus options read from the amadeus section of the shared configuration parser when
 * constructed: masks, passive status codes, export commands, export-on-command behaviour and a
 * client code mask. Missing keys leave built-in defaults in place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace cyveNex.Settings {
    public class AmadeusSettings {

        public List<string> HHLMask { get; } = new List<string>();
        public List<string> HTLMask { get; } = new List<string>();
        public List<string> CCRMask { get; } = new List<string>();
        public List<string> CARMask { get; } = new List<string>();

        public List<string> ExportCommands { get; }
        public List<string> PassiveStatusCodes { get; } = new List<string> { "GK", "AK" };

        public bool ExportOnCommand { get; }
        public string ClientCodeMask { get; set; }
        public IDictionary<string, string> CustomFields { get; } = new Dictionary<string, string>();
        public AmadeusSettings() {
            try {
                ExportCommands = new List<string>(new[] { "TTP", "TTM", "TRFP" });
                // A mask list is taken from the array value only when the key exists; otherwise it
                // is empty. PassiveStatusCodes defaults to GK and AK. If an error occurs here it
                // is traced, and properties not yet assigned keep their initial values.
                HTLMask = ApplicationConfiguration.ConfigParser.GetValue("amadeus", "HTLMask", null) != null ? ApplicationConfiguration.ConfigParser.GetArrayValue("amadeus", "HTLMask", null).ToList() : new List<string>();
                HHLMask = ApplicationConfiguration.ConfigParser.GetValue("amadeus", "HHLMask", null) != null ? ApplicationConfiguration.ConfigParser.GetArrayValue("amadeus", "HHLMask", null).ToList() : new List<string>();
                CARMask = ApplicationConfiguration.ConfigParser.GetValue("amadeus", "CARMask", null) != null ? ApplicationConfiguration.ConfigParser.GetArrayValue("amadeus", "CARMask", null).ToList() : new List<string>();
                CCRMask = ApplicationConfiguration.ConfigParser.GetValue("amadeus", "CCRMask", null) != null ? ApplicationConfiguration.ConfigParser.GetArrayValue("amadeus", "CCRMask", null).ToList() : new List<string>();
                PassiveStatusCodes = ApplicationConfiguration.ConfigParser.GetValue("amadeus", "PassiveStatusCodes", null) != null ? ApplicationConfiguration.ConfigParser.GetArrayValue("amadeus", "PassiveStatusCodes", null).ToList() : new List<string>() { "GK", "AK" };
                ExportOnCommand = ApplicationConfiguration.ConfigParser.GetValue("amadeus", "ExportOnCommand", false);
            } catch (Exception e) {
                Trace.WriteLine(e.Message);
            }
            try {
                // A configured ExportCommands value replaces the TTP, TTM, TRFP defaults. Only the
                // whole value is trimmed, so "TTP, TTM" yields a second item with a leading space.
                if (!string.IsNullOrEmpty(ApplicationConfiguration.ConfigParser.GetValue("amadeus", "ExportCommands", null))) {
                    ExportCommands.Clear();
                    ExportCommands.AddRange(ApplicationConfiguration.ConfigParser.GetValue("amadeus", "ExportCommands", null).Trim().Split(','));
                }
            } catch (Exception e) {
                Trace.WriteLine(e.Message);
            }

            // This read sits outside any try, so a failure here escapes the constructor.
            ClientCodeMask = ApplicationConfiguration.ConfigParser.GetValue("amadeus", "ClientCodeMask", string.Empty).Trim();
        }
    }
}
