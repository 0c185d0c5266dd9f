using System;
using System.IO;
using System.Linq;
using System.Threading;
using cyveNex.Entities;
using cyveNex.Settings;

namespace ImporterTests
{
    /// <summary>
    /// Builds folders, settings and input files for the tests.
    /// </summary>
    internal static class TestFiles
    {
        /// <summary>
        /// An Amadeus H- line for BA 0175 LHR to JFK on 15JAN with status HK.
        /// </summary>
        public const string AirLine = "H-001;002OLHR;LONDON LHR;JFK;NEW YORK JFK;BA    0175 Y Y 15JAN1030 1345 15JAN;HK01;M ;0;777";

        public static string NewFolder()
        {
            // A new folder per call, so tests never see each other's files. Nothing here deletes
            // it.
            var dir = Path.Combine(Path.GetTempPath(), "cyvenex-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // A settings.ini in dir with its working folders relative to dir, the current folder of the tests; the lines given are added to their sections.
        public static string Settings(string dir, string type = "1A", string options = "", string directories = "", string sections = "")
        {
            var path = Path.Combine(dir, "settings.ini");
            // FileDelta 0 lets a file be taken as soon as it is written. The 100 start delay and
            // 100 interval make the timer run soon after start.
            System.IO.File.WriteAllText(path, "[gds]\nType = " + type + "\nSystemId = TEST\n" +
                "[directories]\nFileLocation = in\nProcessedLocation = processed\nErrorLocation = error\n" + directories + "\n" +
                "[options]\nReferenceAPIPath = http://127.0.0.1:9/ref\nFileDelta = 0\nServiceStartDelay = 100\nServiceInterval = 100\n" + options + "\n" +
                sections + "\n");
            return path;
        }

        // An Amadeus AIR file: header, D and I lines, then the lines given.
        public static string Amadeus(string dir, string name, string airOpt, params string[] body)
        {
            var path = Path.Combine(dir, name);
            Directory.CreateDirectory(dir);
            System.IO.File.WriteAllLines(path, new[]
            {
                "AIR-BLK207;" + airOpt + ";;233;0000000000;1A1234567;001001",
                "AMD 0100000001;1/1",
                "GW1234567;1A1234567",
                "MUC1A ABC123001;0101;LONU12345;12345678;LONU12345;12345678;LONU12345;LONU12345;LONU12345",
                "D-261201;261205;261210",
                "I-001;01SMITH/JOHN MR;;APE-JOHN@EXAMPLE.COM/M-447700900123;;",
            }.Concat(body).Concat(new[] { "END" }));
            return path;
        }

        // The settings.ini that ships with the service, copied beside the tests.
        public static string Shipped => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.ini");

        // Loads the settings as the service does and imports the file through the importer of the GDS type.
        public static Transaction Import(string settings, string gds, string file)
        {
            ApplicationConfiguration.LoadConfig(settings, gds);
            return new cyveNex.FileImporter().Instance.ImportFile(new FileInfo(file));
        }

        // The same file, voided: its second line carries VOID.
        public static string AmadeusVoid(string dir, string name, params string[] body)
        {
            var path = Amadeus(dir, name, "IM", body);
            var lines = System.IO.File.ReadAllLines(path);
            lines[1] = "AMD 0100000001VOID;1/1";
            System.IO.File.WriteAllLines(path, lines);
            return path;
        }

        public static bool WaitFor(Func<bool> condition, int seconds = 30)
        {
            // Polls every 100 ms until the condition holds or the time is up. It checks once more
            // at the end, so the result is the last state seen.
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < until)
            {
                Thread.Sleep(100);
            }
            return condition();
        }
    }
}
