/*
 * Reads Sabre mask lists from the sabre section of the configuration when constructed; an absent
 * key gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace cyveNex.Settings {
    public class SabreSettings {

        public List<string> HHLMask { get; } = new List<string>();
        public List<string> HTLMask { get; } = new List<string>();
        public List<string> CARMask { get; } = new List<string>();
        public List<string> PASAIRMask { get; } = new List<string>();
        public SabreSettings() {
            try {
                // Unlike AmadeusSettings, which traces errors and continues, a failure here is
                // rethrown with a Sabre section prefix, so construction fails.
                HTLMask = ApplicationConfiguration.ConfigParser.GetArrayValue("sabre", "HTLMask", null) != null ? ApplicationConfiguration.ConfigParser.GetArrayValue("sabre", "HTLMask", null).ToList() : new List<string>();
                HHLMask = ApplicationConfiguration.ConfigParser.GetArrayValue("sabre", "HHLMask", null) != null ? ApplicationConfiguration.ConfigParser.GetArrayValue("sabre", "HHLMask", null).ToList() : new List<string>();
                CARMask = ApplicationConfiguration.ConfigParser.GetArrayValue("sabre", "CARMask", null) != null ? ApplicationConfiguration.ConfigParser.GetArrayValue("sabre", "CARMask", null).ToList() : new List<string>();
                PASAIRMask = ApplicationConfiguration.ConfigParser.GetArrayValue("sabre", "PASAIRMask", null) != null ? ApplicationConfiguration.ConfigParser.GetArrayValue("sabre", "PASAIRMask", null).ToList() : new List<string>();

            } catch (Exception e) {
                throw new Exception("Config error in Sabre section: " + e.Message);
            }
        }
    }
}
