/*
 * Holds process-wide settings as static properties and builds them from an INI file. LoadConfig
 * creates the parser first, because the GDS, Options, Directories and Queue constructors all read
 * from it. It then loads plugins from plugin sections into three typed lists. The rest of the
 * importer reads these properties, so LoadConfig must run before any of them is used.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using cyveNex.Entities.Interfaces;
using Salaros.Configuration;

namespace cyveNex.Settings {
    public static class ApplicationConfiguration {
        public static GDS GDS { get; set; }
        public static Options Options { get; set; }
        public static Queue Queue { get; set; }
        public static Directories Directories { get; set; }
        public static object GDSConfig { get; set; }
        public static List<IBookingFilePlugin> BookingFilePlugins { get; set; }
        public static List<ITransactionPlugin> TransactionPlugins { get; set; }
        public static List<ISegmentPlugin> SegmentPlugins { get; set; }

        public static string ApplicationVersion { get; set; }

        public static ConfigParser ConfigParser { get; set; }

        /// <summary>
        /// An empty path gives an empty parser, so each settings class falls back to its defaults.
        /// A non-empty gds argument overrides the gds section as the GDS type.
        /// </summary>
        public static void LoadConfig(string configFileLocation = "settings.ini", string gds = "") {
            try
            {
                ApplicationVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                var parserSettings = new ConfigParserSettings {
                    MultiLineValues = MultiLineValues.QuoteDelimitedValues,
                    Culture = new CultureInfo("en-GB")
                };
                if (string.IsNullOrEmpty(configFileLocation)) {
                    ConfigParser = new ConfigParser(parserSettings);
                } else {
                    ConfigParser = new ConfigParser(configFileLocation, parserSettings);
                }

                GDS = new GDS(gds);
                Options = new Options();
                Directories = new Directories();
                Queue = new Queue();
                LoadPlugins();
            } catch {
                throw;
            }

        }

        /// <summary>
        /// Rebuilds the three plugin lists from scratch, so calling it again replaces earlier
        /// plugins.
        /// </summary>
        public static void LoadPlugins() {
            TransactionPlugins = new List<ITransactionPlugin>();
            BookingFilePlugins = new List<IBookingFilePlugin>();
            SegmentPlugins = new List<ISegmentPlugin>();

            foreach (var section in ConfigParser.Sections) {
                if (section.Section.SectionName.StartsWith("plugin")) {
                    try {
                        // The text after the first colon becomes the plugin name, so
                        // "plugin:audit" is named audit. A section with no colon throws and is
                        // skipped.
                        var name = section.Section.SectionName.Split(':')[1];
                        var pluginConfig = new Dictionary<string, string>();
                        foreach (var key in ConfigParser[section.Section.SectionName].Keys) {
                            pluginConfig.Add(key.Name, key.ValueRaw.ToString());
                        }
                        // Every key of the section, including file and type, is handed to the
                        // plugin as its configs. A missing file or type key throws, and any error
                        // skips only this section. An unknown type loads the plugin but adds it to
                        // no list.
                        var plugin = LoadPluginFile(pluginConfig["file"]) as IPlugin;
                        plugin.Name = name;
                        plugin.Configs = pluginConfig;
                        switch (pluginConfig["type"]) {
                            case "BookingFile":
                                BookingFilePlugins.Add((IBookingFilePlugin)plugin);
                                break;
                            case "Transaction":
                                TransactionPlugins.Add((ITransactionPlugin)plugin);
                                break;
                            case "Segment":
                                SegmentPlugins.Add((ISegmentPlugin)plugin);
                                break;
                            default: break;
                        }
                    } catch (Exception ex) {
                        Trace.WriteLine("Error loading " + section.Section.SectionName + ": " + ex.Message);
                    }
                }
            }
        }

        static object LoadPluginFile(string fileName) {
            object obj = null;
            // A relative file name is resolved against the folder of the executing assembly; an
            // absolute one is kept as given.
            fileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), fileName);
            try {
                var dll = Assembly.LoadFrom(fileName);
                // The first exported concrete type implementing IPlugin is created with its
                // parameterless constructor. A library without such a type leaves dllClass null,
                // so the call fails.
                var dllClass = Array.Find(dll.GetExportedTypes(), t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsAbstract);
                try {
                    obj = dll.CreateInstance(dllClass.FullName);
                } catch (Exception) {
                    throw;
                }
            } catch (Exception) {
                throw;
            }
            return obj;
        }
    }
}
