/*
 * Checks that LoadConfig reads an INI file into the static ApplicationConfiguration and the
 * per-GDS settings objects. It also checks that LoadConfig falls back to defaults when values are
 * missing or malformed, or when no file is given. The assembly attribute turns off parallel test
 * runs for the whole test assembly. Both the static configuration and the process-wide current
 * directory, which the other tests change, depend on that.
 */
using System.Globalization;
using System.IO;
using cyveNex.Settings;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ImporterTests
{
    public class SettingsTests
    {
        [Fact]
        public void LoadConfigReadsSectionsValuesAndDefaults()
        {
            var dir = TestFiles.NewFolder();
            var lookup = Path.Combine(dir, "airlines.csv");
            // The lookup file holds two pairs around a line without a comma. The space after the
            // comma is trimmed and the bad line dropped, leaving exactly two entries.
            System.IO.File.WriteAllText(lookup, "ZZ, BA\nbad line\nYY,LH\n");
            var ini = Path.Combine(dir, "settings.ini");
            // Lines starting with ";" or "#" are comments, and a quoted value may span several
            // lines.
            System.IO.File.WriteAllText(ini, @"; comment
[gds]
Type = 1S
FileMask = *.mir
SystemId = SYS1

[directories]
FileLocation = C:\in\
ProcessedLocation = out
MonthFolders = true

[options]
# another comment
HotelData = false
FileDelta = 1,500
ServiceInterval = nope
EmailAddressImportBlacklist = a@b.com,c@d.com
AirlinePassiveStatusCodes = GK,HK
AirlineOverrideLookupFile = " + lookup + @"

[amadeus]
CARMask = ""first;regex,with,commas
  second
""
PassiveStatusCodes = GK
ExportCommands = TTP,TKT

[sabre]
HTLMask = ""^M3(?<seg_nbr>\d{2})""
");
            // With an empty GDS argument, the type is read from the file's [gds] section.
            ApplicationConfiguration.LoadConfig(ini, "");

            Assert.Equal("1S", ApplicationConfiguration.GDS.GDSType);
            // FileMask is upper-cased, and the trailing backslash of FileLocation is removed.
            Assert.Equal("*.MIR", ApplicationConfiguration.GDS.FileMask);
            Assert.Equal("SYS1", ApplicationConfiguration.GDS.SystemId);
            Assert.Equal(@"C:\in", ApplicationConfiguration.Directories.FileLocation);
            Assert.True(ApplicationConfiguration.Directories.MonthFolders);
            Assert.False(ApplicationConfiguration.Directories.PrefixDateOnFileName);
            Assert.Null(ApplicationConfiguration.Directories.ExportLocation);
            var options = ApplicationConfiguration.Options;
            Assert.False(options.HotelData);
            Assert.True(options.CarData);
            // "1,500" is read as 1500, and "nope" leaves ServiceInterval at its default of 10000.
            Assert.Equal(1500, options.FileDelta);
            Assert.Equal(10000, options.ServiceInterval);
            Assert.Equal(new[] { "a@b.com", "c@d.com" }, options.EmailAddressImportBlacklist);
            Assert.Equal(new[] { "GK", "HK" }, options.AirPassiveStatusCodes);
            Assert.Equal("BA", options.AirlineLookupData["ZZ"]);
            Assert.Equal("LH", options.AirlineLookupData["YY"]);
            Assert.Equal(2, options.AirlineLookupData.Count);
            Assert.True(ApplicationConfiguration.Queue.Enabled);
            Assert.Null(ApplicationConfiguration.Queue.Url);

            var amadeus = new AmadeusSettings();
            // Each line of the quoted CARMask value is one mask; semicolons and commas inside it
            // do not split it, and a mask left unset gives an empty list.
            Assert.Equal(new[] { "first;regex,with,commas", "second" }, amadeus.CARMask);
            Assert.Empty(amadeus.HTLMask);
            Assert.Equal(new[] { "GK" }, amadeus.PassiveStatusCodes);
            Assert.Equal(new[] { "TTP", "TKT" }, amadeus.ExportCommands);
            var sabre = new SabreSettings();
            Assert.Equal(new[] { @"^M3(?<seg_nbr>\d{2})" }, sabre.HTLMask);
            Assert.Empty(sabre.CARMask);
        }

        [Fact]
        public void LoadConfigWithoutFileGivesDefaults()
        {
            // With no file, every value is a default and the GDS type comes from the argument.
            ApplicationConfiguration.LoadConfig(null, "1A");
            Assert.Equal("1A", ApplicationConfiguration.GDS.GDSType);
            Assert.Equal(1, ApplicationConfiguration.Options.ProcessingThreads);
            Assert.Equal(string.Empty, ApplicationConfiguration.Directories.FileLocation);
            Assert.Empty(ApplicationConfiguration.BookingFilePlugins);
        }
    }
}
