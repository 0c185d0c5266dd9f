/*
 * Exercises the import service end to end. Each test writes a settings.ini into a fresh temporary
 * folder and makes that folder the current directory, since the settings name their working
 * folders relative to it. StartIn starts the service through OnStart and lets its timers do the
 * work. LoadIn instead loads the settings itself and returns an unstarted Service, whose
 * ServiceProcess and SendFiles the tests call directly. Engine.Closing is static and is cleared
 * before every run. One test launches the built service under mono-service as a separate process,
 * and one answers the queue posts with a local TestHttp server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using cyveNex.File.Importer;
using cyveNex.Settings;
using Newtonsoft.Json.Linq;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace ImporterTests
{
    public class ServiceTests
    {
        /// <summary>
        /// OnStart and OnStop are reached only through this subclass. Stop is declared new, so it
        /// hides the base Stop rather than overriding it.
        /// </summary>
        private class TestService : Service
        {
            public void Start() => OnStart(new string[0]);

            public new void Stop() => OnStop();
        }

        /// <summary>
        /// No config is loaded here. The service finds the settings.ini already written into dir
        /// once that folder is current, as the account list check in the first test shows.
        /// </summary>
        private static TestService StartIn(string dir)
        {
            var service = new TestService();
            Directory.SetCurrentDirectory(dir);
            Engine.Closing = false;
            service.Start();
            return service;
        }

        /// <summary>
        /// The settings are loaded with an empty GDS argument, so the type comes from the file. The
        /// processed folder is created here because nothing calls OnStart, which otherwise creates
        /// the working folders.
        /// </summary>
        private static Service LoadIn(string dir, string options = "", string directories = "", string sections = "")
        {
            ApplicationConfiguration.LoadConfig(TestFiles.Settings(dir, "1A", options, directories, sections), "");
            Directory.CreateDirectory(Path.Combine(dir, "processed"));
            var service = new Service();
            Directory.SetCurrentDirectory(dir);
            Engine.Closing = false;
            return service;
        }

        [Fact]
        public void StartCreatesTheFoldersAndItsTimerImportsAFile()
        {
            var dir = TestFiles.NewFolder();
            // The queue is turned off so no sender timer starts, and the options name the account
            // list file.
            TestFiles.Settings(dir, "1A", "AccountCodeImportFileName = " + Path.Combine(dir, "accounts.txt"), sections: "[queue]\nEnabled = false");
            System.IO.File.WriteAllLines(Path.Combine(dir, "accounts.txt"), new[] { "CLIENT01" });
            var service = StartIn(dir);
            try
            {
                Assert.True(Directory.Exists(Path.Combine(dir, "processed")));
                Assert.True(Directory.Exists(Path.Combine(dir, "error")));
                // With the queue disabled, SenderTimer stays null.
                Assert.Null(service.SenderTimer);
                Assert.Equal(new[] { "CLIENT01" }, ApplicationConfiguration.Options.AccountCodeImportList);
                // The AITAN line names CLIENT01, the one listed account. The service's own timer
                // picks the file up, so WaitFor polls for up to 30 seconds.
                TestFiles.Amadeus(Path.Combine(dir, "in"), "start.txt", "IM", TestFiles.AirLine, "AITANCLIENT01");
                Assert.True(TestFiles.WaitFor(() => System.IO.File.Exists(Path.Combine(dir, "processed", "start.txt"))));
                Assert.True(System.IO.File.Exists(Path.Combine(dir, "json", "start.txt.json")));
            }
            finally
            {
                service.Stop();
            }
        }

        [Fact]
        public void BadConfigLogsAndExitsWithOne()
        {
            var dir = TestFiles.NewFolder();
            var bin = Path.GetDirectoryName(typeof(Service).Assembly.Location);
            // The built assemblies and config files are copied so the service runs from its own
            // folder beside a settings.ini with the unknown type XX.
            foreach (var file in Directory.GetFiles(bin).Where(f => f.EndsWith(".dll") || f.EndsWith(".exe") || f.EndsWith(".config")))
            {
                System.IO.File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            }
            TestFiles.Settings(dir, "XX");
            // mono-service gets a lock file and the working folder. The process must end within 60
            // seconds with exit code 1 and an ERROR in its output, and must never report that it
            // started.
            var start = new ProcessStartInfo("mono-service", "--debug -l:" + Path.Combine(dir, "lock") + " -d:" + dir + " " + Path.Combine(dir, "cyveNex.File.Importer.Service.exe"))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(1, process.ExitCode);
                Assert.Contains("ERROR", output);
                Assert.DoesNotContain("Service started!", output);
            }
        }

        [Fact]
        public void ImportWritesJsonMovesTheFileAndRefusesEmptyOrNewFiles()
        {
            var dir = TestFiles.NewFolder();
            var service = LoadIn(dir);
            var input = Path.Combine(dir, "in");
            TestFiles.Amadeus(input, "good.txt", "IM", TestFiles.AirLine);
            // An empty file is left in the input folder and gets no JSON, while the good file is
            // turned into JSON and moved to processed.
            System.IO.File.WriteAllText(Path.Combine(input, "empty.txt"), string.Empty);
            service.ServiceProcess();

            var json = JObject.Parse(System.IO.File.ReadAllText(Path.Combine(dir, "json", "good.txt.json")));
            Assert.Equal("ABC123", (string)json["BookingFiles"][0]["FileData"]["Locator"]);
            Assert.True(System.IO.File.Exists(Path.Combine(dir, "processed", "good.txt")));
            Assert.True(System.IO.File.Exists(Path.Combine(input, "empty.txt")));
            Assert.False(System.IO.File.Exists(Path.Combine(dir, "json", "empty.txt.json")));

            // With FileDelta raised to 600000, a file just written is left in the input folder
            // untouched.
            ApplicationConfiguration.Options.FileDelta = 600000;
            TestFiles.Amadeus(input, "new.txt", "IM", TestFiles.AirLine);
            service.ServiceProcess();
            Assert.True(System.IO.File.Exists(Path.Combine(input, "new.txt")));
        }

        [Fact]
        public void AccountCodeListKeepsOtherClientsOutOfJson()
        {
            var dir = TestFiles.NewFolder();
            var service = LoadIn(dir);
            // Only CLIENT01 is listed, so the file for OTHER gets no JSON but is still moved to
            // processed.
            ApplicationConfiguration.Options.AccountCodeImportList = new List<string> { "CLIENT01" };
            TestFiles.Amadeus(Path.Combine(dir, "in"), "listed.txt", "IM", "AITANCLIENT01");
            TestFiles.Amadeus(Path.Combine(dir, "in"), "other.txt", "IM", "AITANOTHER");
            service.ServiceProcess();

            Assert.True(System.IO.File.Exists(Path.Combine(dir, "json", "listed.txt.json")));
            Assert.False(System.IO.File.Exists(Path.Combine(dir, "json", "other.txt.json")));
            Assert.True(System.IO.File.Exists(Path.Combine(dir, "processed", "other.txt")));
        }

        [Fact]
        public void MonthFoldersUniqueNamesAndDatePrefix()
        {
            var dir = TestFiles.NewFolder();
            var service = LoadIn(dir, directories: "MonthFolders = true");
            // With MonthFolders on, processed files go to a yyyyMM subfolder for the current
            // month. An a.txt already there makes the new one a(1).txt.
            var month = Path.Combine(dir, "processed", DateTime.Now.ToString("yyyyMM"));
            Directory.CreateDirectory(month);
            System.IO.File.WriteAllText(Path.Combine(month, "a.txt"), "earlier");
            TestFiles.Amadeus(Path.Combine(dir, "in"), "a.txt", "IM");
            service.ServiceProcess();
            Assert.True(System.IO.File.Exists(Path.Combine(month, "a(1).txt")));

            // PrefixDateOnFileName adds a date and time prefix before the name: eight digits, an
            // underscore, then six digits.
            ApplicationConfiguration.Directories.PrefixDateOnFileName = true;
            TestFiles.Amadeus(Path.Combine(dir, "in"), "b.txt", "IM");
            service.ServiceProcess();
            Assert.Matches(@"^\d{8}_\d{6}_b\.txt$", Path.GetFileName(Assert.Single(Directory.GetFiles(month, "*b.txt"))));
        }

        [Fact]
        public void AFileThatCannotBeMovedGoesToTheErrorLocation()
        {
            var dir = TestFiles.NewFolder();
            var service = LoadIn(dir);
            // The processed folder is replaced by a plain file so that moving into it fails. The
            // input file then goes to the error folder and leaves the input.
            Directory.Delete(Path.Combine(dir, "processed"));
            System.IO.File.WriteAllText(Path.Combine(dir, "processed"), "not a folder");
            Directory.CreateDirectory(Path.Combine(dir, "error"));
            TestFiles.Amadeus(Path.Combine(dir, "in"), "stuck.txt", "IM");
            service.ServiceProcess();

            Assert.True(System.IO.File.Exists(Path.Combine(dir, "error", "stuck.txt")));
            Assert.False(System.IO.File.Exists(Path.Combine(dir, "in", "stuck.txt")));
        }

        [Fact]
        public void VoidExportAndCopyLocations()
        {
            var dir = TestFiles.NewFolder();
            var service = LoadIn(dir,
                directories: "VoidLocation = " + Path.Combine(dir, "void") + "\nFileCopyLocation = " + Path.Combine(dir, "copy"),
                sections: "[export]\nExportLocation = " + Path.Combine(dir, "export") + "\n[amadeus]\nExportOnCommand = true");
            foreach (var folder in new[] { "void", "copy", "export" })
            {
                Directory.CreateDirectory(Path.Combine(dir, folder));
            }
            // The void file is copied to the void location yet still moved to processed. The B-TTP
            // line, with ExportOnCommand on, sends the ticket file to the export location. The
            // copy location receives both files.
            TestFiles.AmadeusVoid(Path.Combine(dir, "in"), "void.txt");
            TestFiles.Amadeus(Path.Combine(dir, "in"), "ticket.txt", "IM", "B-TTP/RT");
            service.ServiceProcess();

            Assert.True(System.IO.File.Exists(Path.Combine(dir, "void", "void.txt")));
            Assert.True(System.IO.File.Exists(Path.Combine(dir, "processed", "void.txt")));
            Assert.True(System.IO.File.Exists(Path.Combine(dir, "export", "ticket.txt")));
            Assert.True(System.IO.File.Exists(Path.Combine(dir, "copy", "ticket.txt")));
            Assert.True(System.IO.File.Exists(Path.Combine(dir, "copy", "void.txt")));
        }

        [Fact]
        public void SendFilesPostsAndDeletesAcceptedFilesAndStopsAtARefusal()
        {
            var dir = TestFiles.NewFolder();
            var received = new List<string>();
            var status = 200;
            // The handler records the Authorization and X-FileName headers with the body and
            // answers with the captured status, so changing status changes later replies.
            using (var http = new TestHttp((request, body) =>
            {
                received.Add(request.Headers["Authorization"] + "|" + request.Headers["X-FileName"] + "|" + body);
                return Tuple.Create(status, "");
            }))
            {
                var service = LoadIn(dir, sections: "[queue]\nUrl = " + http.Url + "queue\nUser = user\nPwd = secret");
                var jsonDir = Path.Combine(dir, "json");
                Directory.CreateDirectory(jsonDir);
                var accepted = Path.Combine(jsonDir, "a.json");
                System.IO.File.WriteAllText(accepted, "{\"a\":1}");
                // A 200 reply deletes the posted file. The header carries basic credentials for
                // user:secret, and X-FileName carries the full path.
                service.SendFiles();
                Assert.False(System.IO.File.Exists(accepted));
                var basic = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("user:secret"));
                Assert.Equal(basic + "|" + accepted + "|{\"a\":1}", Assert.Single(received));

                // After a 500 reply only one more request is made and both b.json and c.json
                // remain, so sending stops at the first refusal.
                status = 500;
                System.IO.File.WriteAllText(Path.Combine(jsonDir, "b.json"), "{}");
                System.IO.File.WriteAllText(Path.Combine(jsonDir, "c.json"), "{}");
                service.SendFiles();
                Assert.Equal(2, received.Count);
                Assert.Equal(2, Directory.GetFiles(jsonDir).Length);
            }
        }

        [Fact]
        public void TraceModeSendsImporterTraceToTheLog()
        {
            var dir = TestFiles.NewFolder();
            TestFiles.Settings(dir, "1A", "TraceMode = true", sections: "[queue]\nEnabled = false");
            // A memory target whose layout holds only the message captures all levels, so the
            // trace line can be matched exactly.
            var target = new MemoryTarget { Layout = "${message}" };
            var config = new LoggingConfiguration();
            config.AddRuleForAllLevels(target);
            LogManager.Configuration = config;
            var service = StartIn(dir);
            try
            {
                TestFiles.Amadeus(Path.Combine(dir, "in"), "traced.txt", "IM");
                // TraceMode makes the importer's trace, including the line "Locator: ABC123",
                // reach the log.
                Assert.True(TestFiles.WaitFor(() => target.Logs.ToList().Contains("Locator: ABC123")));
            }
            finally
            {
                service.Stop();
                // The logging configuration is reset so the memory target does not outlive the
                // test.
                LogManager.Configuration = null;
            }
        }

        [Fact]
        public void PluginsOfEachTypeRun()
        {
            var dir = TestFiles.NewFolder();
            // Three sections load TestPlugin.dll as a booking file, a transaction and a segment
            // plugin. Each leaves its mark in the JSON: a FileData prop, a parse warning and a
            // segment prop.
            var service = LoadIn(dir, sections:
                "[plugin:first]\nfile = TestPlugin.dll\ntype = BookingFile\n" +
                "[plugin:second]\nfile = TestPlugin.dll\ntype = Transaction\n" +
                "[plugin:third]\nfile = TestPlugin.dll\ntype = Segment\n");
            TestFiles.Amadeus(Path.Combine(dir, "in"), "plugin.txt", "IM", TestFiles.AirLine);
            service.ServiceProcess();

            var json = JObject.Parse(System.IO.File.ReadAllText(Path.Combine(dir, "json", "plugin.txt.json")));
            Assert.Equal("BookingFile", (string)json["BookingFiles"][0]["FileData"]["Props"]["first"]);
            Assert.Contains("second Transaction", json["ParseWarnings"].Select(x => (string)x));
            Assert.Equal("Segment", (string)json["BookingFiles"][0]["Segments"][0]["SegmentProps"]["third"]);
        }
    }
}
