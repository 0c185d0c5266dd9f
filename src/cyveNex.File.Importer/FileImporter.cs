/*
 * Picks a GDS-specific importer library from the configured GDS type code, loads that assembly by
 * name and creates its FileImporter class as Instance. ApplicationConfiguration.LoadConfig must
 * have run first so the GDS type is set.
 */
using System;
using System.Globalization;
using System.Reflection;
using cyveNex.Entities.Interfaces;
using cyveNex.Settings;

namespace cyveNex {
    public class FileImporter {
        public IFileImporter Instance { get; set; }

        public FileImporter() {
            try {
                var libName = string.Empty;
                // Matching ignores case, and 1G and 1V share one library. An unknown code leaves
                // the name empty, so the load below throws and the constructor fails.
                switch (ApplicationConfiguration.GDS.GDSType.ToUpper(CultureInfo.InvariantCulture)) {
                    case "1G":
                    case "1V":
                        libName = "cyveNex.Travelport";
                        break;
                    case "1A":
                        libName = "cyveNex.Amadeus";
                        break;
                    case "1S":
                        libName = "cyveNex.Sabre";
                        break;
                    case "EV":
                        libName = "cyveNex.Evolvi";
                        break;
                    case "TL":
                        libName = "cyveNex.Trainline";
                        break;
                    case "HZ":
                        libName = "cyveNex.HotelZon";
                        break;
                    default:
                        break;
                }
                var assembly = Assembly.Load(libName);
                // If the type is missing or does not implement IFileImporter, Instance is null.
                Instance = assembly?.CreateInstance(libName + ".FileImporter") as IFileImporter;
            } catch (Exception) {
                throw;
            }
        }
    }
}
