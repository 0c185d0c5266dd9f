/*
 * Hosts the importer as a Windows service driven by two System.Threading timers. OnStart loads
 * settings.ini, optionally routes Trace output into NLog and makes sure the working folders exist;
 * on any failure it ends the process with exit code 1. The main timer lists up to 1000 matching
 * files from the input folder and hands them to Engine, which writes JSON files into a json folder
 * under the working directory. The sender timer, created only when the queue is enabled, posts
 * those JSON files to the configured URL and deletes each one it sends. OnStop sets Engine.Closing
 * and disposes both timers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading;
using System.Text;
using cyveNex.Settings;
using NLog;

namespace cyveNex.File.Importer
{
    public class Service : System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// Drives ServiceTimerTick; created in OnStart.
        /// </summary>
        public Timer Timer { get; set; }

        /// <summary>
        /// Drives SenderTimerTick; stays null unless Queue.Enabled is set.
        /// </summary>
        public Timer SenderTimer { get; set; }

        public FileImporter FileImporter { get; set; }

        public string JsonDir { get; set; }

        /// <summary>
        /// Shared NLog logger; Engine and ServiceTraceListener also write through it.
        /// </summary>
        public static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public Service()
        {
            InitializeComponent();

            // Windows services start with the system folder as their current directory. Switching
            // to the program folder makes the relative settings.ini and the json folder resolve
            // next to the executable.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            var assembly = Assembly.GetExecutingAssembly();
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            Logger.Info("cyveNex Reader Version: {0}", fileVersionInfo.FileVersion);
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                // Order matters: settings must be loaded before tracing, the directory checks and
                // the timers read them.
                ReadConfiguration();
                StartTracing();
                CheckWorkingDirectories();
                this.FileImporter = new FileImporter();

                Logger.Info("Service starting...");
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                ExitCode = 1;
                // Exiting here means the timers below are never created.
                Environment.Exit(1);
                return;
            }

            var timerCallback = new TimerCallback(ServiceTimerTick);
            var senderTimerCallback = new TimerCallback(SenderTimerTick);

            // The first tick is due after ServiceStartDelay, and the timer then repeats every
            // ServiceInterval.
            Timer = new Timer(timerCallback, null,
                ApplicationConfiguration.Options.ServiceStartDelay,
                ApplicationConfiguration.Options.ServiceInterval);

            if (ApplicationConfiguration.Queue.Enabled)
            {
                SenderTimer = new Timer(senderTimerCallback, null,
                    ApplicationConfiguration.Options.ServiceStartDelay,
                    ApplicationConfiguration.Options.ServiceInterval);
            }

            Logger.Info("Service started!");
        }

        /// <summary>
        /// Any load failure, including a missing account-code file, is rethrown as a plain
        /// Exception carrying the original message, which OnStart turns into a process exit.
        /// </summary>
        private void ReadConfiguration()
        {
            try
            {
                Logger.Info("Loading config file...");
                ApplicationConfiguration.LoadConfig("settings.ini", "");
                Logger.Info("Config file loaded!");

                if (!string.IsNullOrEmpty(ApplicationConfiguration.Options.AccountCodeImportFileName))
                {
                    // Each line of the file becomes one account code for Engine's Export2JSON
                    // filter; lines are kept as read, without trimming.
                    ApplicationConfiguration.Options.AccountCodeImportList =
                        System.IO.File.ReadAllLines(ApplicationConfiguration.Options.AccountCodeImportFileName).ToList();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error loading config file! " + ex.Message);
            }
        }

        protected override void OnStop()
        {
            try
            {
                Logger.Info("Service stopping...");
                // Workers see this only after their next dequeue, so a file already being imported
                // finishes first. OnStop does not wait for running workers.
                Engine.Closing = true;
                Timer?.Dispose();
                if (SenderTimer != null)
                {
                    SenderTimer.Dispose();
                }
                Logger.Info("Service stopped!");
                StopTracing();
            }
            catch (Exception ex)
            {
                Logger.Error("Service stoping error: {0}", ex.Message);
            }
        }

        public void ServiceTimerTick(object Status)
        {
            // Stops the timer first, so further ticks do not start while a long processing run is
            // still going.
            Timer.Change(Timeout.Infinite, Timeout.Infinite);
            try
            {
                ServiceProcess();
                // After a run, the next one is again ServiceStartDelay away, not ServiceInterval.
                Timer.Change(ApplicationConfiguration.Options.ServiceStartDelay,
                    ApplicationConfiguration.Options.ServiceInterval);
            }
            catch (Exception ex)
            {
                Logger.Error("Service fault: " + ex.Message);
                // After a failure, the next attempt waits ServiceRetryInterval longer. With
                // ServiceStartDelay 5000 and ServiceRetryInterval 30000, the next tick is due
                // after 35000.
                Timer.Change(ApplicationConfiguration.Options.ServiceStartDelay + ApplicationConfiguration.Options.ServiceRetryInterval,
                    ApplicationConfiguration.Options.ServiceInterval);
            }
        }

        public void SenderTimerTick(object Status)
        {
            // Same disable, run and re-arm pattern as ServiceTimerTick.
            SenderTimer.Change(Timeout.Infinite, Timeout.Infinite);
            try
            {
                SendFiles();
                SenderTimer.Change(ApplicationConfiguration.Options.ServiceStartDelay,
                    ApplicationConfiguration.Options.ServiceInterval);
            }
            catch (Exception ex)
            {
                Logger.Error("Sender fault: " + ex.Message);
                SenderTimer.Change(ApplicationConfiguration.Options.ServiceStartDelay + ApplicationConfiguration.Options.ServiceRetryInterval,
                    ApplicationConfiguration.Options.ServiceInterval);
            }
        }

        public void ServiceProcess()
        {
            // The queue is filled from a snapshot of at most 1000 file names; files arriving later
            // wait for the next tick.
            var queue = new ConcurrentQueue<string>(GetFiles());
            if (queue == null || queue.Count == 0)
            {
                return;
            }
            var jsonDir = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "json");
            // CreateDirectory does nothing when the folder already exists.
            System.IO.Directory.CreateDirectory(jsonDir);
            try
            {
                var engine = new Engine();
                // Blocks this timer thread until all worker tasks have drained the queue.
                engine.ProcessFiles(queue, jsonDir);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Posts JSON files one by one in enumeration order, at most 1000 per tick.
        /// </summary>
        public void SendFiles()
        {
            var jsonDir = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "json");
            var jsonFiles = System.IO.Directory.EnumerateFiles(jsonDir, "*.json", System.IO.SearchOption.TopDirectoryOnly).Take(1000).ToList();
            if (jsonFiles.Count == 0)
            {
                return;
            }

            try
            {
                foreach (var file in jsonFiles)
                {
                    // A file may have disappeared since the listing was taken; such names are
                    // skipped.
                    if (System.IO.File.Exists(file))
                    {
                        Logger.Info("Sending file " + file);
                        try
                        {
                            var json = System.IO.File.ReadAllText(file);

                            // Empty files are not posted but are still deleted below.
                            if (json.Length != 0)
                            {
                                SendFile(json, file);
                                Logger.Info("Sent file " + file + "!");
                            }
                            else
                            {
                                Logger.Info("Zero size file " + file + " ignored!");
                            }

                            // A file is deleted only after a successful post or when it is empty,
                            // so a failed send keeps the file for the next tick.
                            System.IO.File.Delete(file);
                            Logger.Info("File " + file + " removed!");
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn("File " + file + " failed to send!! " + ex.Message);
                            // The first failure ends this batch; the remaining files wait for the
                            // next tick.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("File sending error: " + ex.Message);
            }
        }

        private static void CheckWorkingDirectories()
        {
            try
            {
                // The input, processed and error folders are required; ExportLocation is checked
                // only when configured. The first invalid folder throws and stops OnStart.
                CheckDirectory(ApplicationConfiguration.Directories.FileLocation, "File Directory not valid!");
                CheckDirectory(ApplicationConfiguration.Directories.ProcessedLocation, "Processed Directory not valid!");
                CheckDirectory(ApplicationConfiguration.Directories.ErrorLocation, "Error Directory not valid!");
                if (!string.IsNullOrEmpty(ApplicationConfiguration.Directories.ExportLocation))
                {
                    CheckDirectory(ApplicationConfiguration.Directories.ExportLocation, "Export Directory not valid");
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Creates the folder if it is missing, then confirms it exists; an empty name throws
        /// before any file-system call.
        /// </summary>
        private static void CheckDirectory(string directory, string warning)
        {
            try
            {
                if (string.IsNullOrEmpty(directory))
                {
                    throw new ArgumentNullException("Directory name null!" + warning);
                }
                Directory.CreateDirectory(directory);
                if (!Directory.Exists(directory))
                {
                    throw new DirectoryNotFoundException("Directory " + directory + " check error! " + warning);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        private static List<string> GetFiles()
        {
            try
            {
                // Only the top level of the input folder is listed, filtered by the GDS file mask,
                // and at most 1000 names are returned.
                return Directory.EnumerateFiles(ApplicationConfiguration.Directories.FileLocation,
                        ApplicationConfiguration.GDS.FileMask, SearchOption.TopDirectoryOnly)
                    .Take(1000)
                    .ToList();
            }
            catch
            {
                throw;
            }
        }

        private static void StartTracing()
        {
            if (ApplicationConfiguration.Options.TraceMode)
            {
                Logger.Info("Creating trace listener...");
                // Routes Trace.WriteLine output, used throughout Engine, into NLog at Trace level.
                TraceListener traceLogger = new ServiceTraceListener();

                Logger.Info("Trace listner created!");
                traceLogger.TraceOutputOptions |= TraceOptions.DateTime;
                Logger.Info("Add Trace to listeners...");

                Trace.Listeners.Add(traceLogger);

                Logger.Info("Trace add to listeners!");
                // AutoFlush makes each trace call flush the listeners immediately.
                Trace.AutoFlush = true;
            }
        }

        private static void StopTracing()
        {
            if (ApplicationConfiguration.Options.TraceMode)
            {
                // Clear removes every listener, including any default ones, not only the one added
                // in StartTracing.
                Trace.Listeners.Clear();
            }
        }

        /// <summary>
        /// Posts one JSON document and throws unless the reply is 200 OK. SendFiles therefore keeps
        /// the file on any other status, including other 2xx codes.
        /// </summary>
        public static void SendFile(string json, string fileName)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    // Basic authentication: the user and password are joined by a colon, encoded
                    // as ASCII and then as Base64 into the Authorization header.
                    var byteArray = Encoding.ASCII.GetBytes(ApplicationConfiguration.Queue.User + ":" + ApplicationConfiguration.Queue.Pwd);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));
                    // fileName is the full path of the JSON file, since SendFiles gets it by
                    // listing the absolute json folder.
                    client.DefaultRequestHeaders.Add("X-FileName", fileName);
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    var content = new StringContent(json, Encoding.UTF8, "application/json");

                    // .Result blocks the sender timer thread until the response arrives; a network
                    // failure surfaces as an AggregateException.
                    using (var response = client.PostAsync(ApplicationConfiguration.Queue.Url, content).Result)
                    {
                        if (response.StatusCode != HttpStatusCode.OK)
                        {
                            throw new HttpRequestException();
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        [DebuggerNonUserCode]
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        [MTAThread]
        [DebuggerNonUserCode]
        public static void Main()
        {
            // Registers this single service with the service control manager and blocks until it
            // stops.
            System.ServiceProcess.ServiceBase[] ServicesToRun = new System.ServiceProcess.ServiceBase[] { new Service() };
            System.ServiceProcess.ServiceBase.Run(ServicesToRun);
        }

        [DebuggerStepThrough]
        private void InitializeComponent()
        {
            ServiceName = "cyveNex File Importer Service";
        }
    }
}
