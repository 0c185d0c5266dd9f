/*
 * Imports a batch of queued input files with parallel workers and then files each one away.
 * ProcessFiles starts as many workers as the ProcessingThreads option and blocks until they have
 * drained the shared queue. Each worker checks a file's size and age and imports it. When the
 * import yields booking files that pass the account-code filter, the worker runs segment
 * processing and the transaction plugins and writes the transaction as JSON into jsonDir for later
 * sending. After a successful import, whether or not JSON was written, the file is copied to the
 * optional copy, export-copy and void folders and moved to the export, processed or error folder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using cyveNex.Entities;
using cyveNex.Helpers;
using Newtonsoft.Json;

namespace cyveNex.File.Importer
{
    public class Engine
    {
        /// <summary>
        /// Set by the service's stop handler. Each worker reads it right after taking a name off
        /// the queue and returns without touching that file, so the file stays in the input folder.
        /// Being static, it applies to every Engine instance.
        /// </summary>
        public static bool Closing;

        /// <summary>
        /// Blocks the calling timer thread until every worker has finished. With ProcessingThreads
        /// 4 and 10 queued names, four workers race to dequeue until the queue is empty; a setting
        /// of 0 starts no workers and leaves the queue untouched.
        /// </summary>
        public void ProcessFiles(ConcurrentQueue<string> queue, string jsonDir)
        {
            var tasks = new List<Task>();
            var threads = Settings.ApplicationConfiguration.Options.ProcessingThreads;
            for (int x = 0; x < threads; x++)
            {
                // Task.Run with an async lambda returns a task that completes only when
                // ProcessFile itself finishes, including its awaited segment processing, so
                // WaitAll below covers the whole run.
                Task<bool> task = Task.Run(() => ProcessFile(queue, jsonDir));
                tasks.Add(task);
            }
            Task.WaitAll(tasks.ToArray());
        }

        private async Task<bool> ProcessFile(ConcurrentQueue<string> queue, string jsonDir)
        {
            try
            {
                // One helper per worker, reused for every file this worker takes.
                var transHelper = new TransactionHelper();
                string fileName;
                // A worker ends when TryDequeue finds the queue empty; ConcurrentQueue hands each
                // name to only one worker.
                while (queue.TryDequeue(out fileName))
                {
                    if (Closing)
                    {
                        return true;
                    }
                    // Failures for a single file are caught below and logged, so the worker
                    // carries on with the next name. A file that throws before the copy and move
                    // steps is left in the input folder and is listed again on a later timer tick.
                    try
                    {
                        var fileImporter = new FileImporter();
                        var fileInfo = new System.IO.FileInfo(fileName);
                        Service.Logger.Info("{fileName} checking length...", fileInfo.Name);
                        Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "File length: {0}", fileInfo.Length));
                        // Empty files are rejected rather than imported; the throw skips copying
                        // and moving.
                        if (fileInfo.Length == 0)
                        {
                            throw new Exception(cyveNex.Properties.Resources.ERRORZEROLENGTHFILE);
                        }

                        Service.Logger.Info("{fileName} checking date...", fileInfo.Name);
                        Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Elapased time: {0}",
                            (DateTime.Now - fileInfo.CreationTime).TotalSeconds.ToString(CultureInfo.InvariantCulture)));
                        // FileDelta is in milliseconds since the file's creation time. With
                        // FileDelta 5000 and a file created 2 seconds ago, 2000 < 5000, so the
                        // file is skipped this round and retried later.
                        if ((DateTime.Now - fileInfo.CreationTime).TotalMilliseconds < Settings.ApplicationConfiguration.Options.FileDelta)
                        {
                            throw new Exception("File time delta too low!");
                        }

                        Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Processing file: {0}", fileInfo.Name));
                        var trans = fileImporter.Instance.ImportFile(fileInfo);
                        // The conditions short-circuit left to right, so Export2JSON runs only
                        // when there is at least one booking file. If any condition fails, no JSON
                        // is written, but the file is still copied and moved below.
                        if (trans != null && trans.BookingFiles != null && trans.BookingFiles.Count() > 0 && Export2JSON(trans))
                        {
                            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Processing completed! {0} BFs created. ",
                                trans.BookingFiles.Count));

                            // Segment processing finishes before any plugin sees the transaction,
                            // and plugins run in the order the configuration lists them.
                            await transHelper.ProcessSegments(trans);
                            foreach (var plugin in Settings.ApplicationConfiguration.TransactionPlugins)
                            {
                                plugin.Process(trans, fileInfo);
                            }
                            var transJson = JsonConvert.SerializeObject(trans);

                            // The JSON file is named after the input file plus .json, so data.txt
                            // becomes data.txt.json; the service's SendFiles later posts and
                            // deletes these. A later input with the same name overwrites an unsent
                            // JSON file.
                            System.IO.File.WriteAllText(System.IO.Path.Combine(jsonDir, fileInfo.Name + ".json"), transJson);
                        }
                        else
                        {
                            Trace.WriteLine("Processing completed! No BFs created. ");
                        }
                        // The copy steps read from the original path, so they must run before
                        // MoveProcessedFile takes the file out of the input folder. trans may be
                        // null here; the export-copy and void steps check for that.
                        ProcessFileCopyLocation(fileInfo);
                        ProcessExportCopyFileLocation(trans);
                        ProcessVoidLocation(trans);
                        MoveProcessedFile(trans, fileInfo);
                    }
                    catch (Exception ex)
                    {
                        Service.Logger.Error("Processing Error: {fileName} - {ex}", fileName, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Service.Logger.Error(ex);
            }
            return true;
        }

        /// <summary>
        /// Copies export-type transactions to the optional ExportCopyLocation. The copy does not
        /// overwrite, so an existing file of the same name makes File.Copy throw; that and any
        /// other failure is only logged as a warning, and the move still happens.
        /// </summary>
        private void ProcessExportCopyFileLocation(Entities.Transaction transaction)
        {
            if (!string.IsNullOrEmpty(Settings.ApplicationConfiguration.Directories.ExportCopyLocation) && transaction != null && transaction.FileType == FileType.Export)
            {
                try
                {
                    Service.Logger.Info("Copying file to " + Settings.ApplicationConfiguration.Directories.ExportCopyLocation);

                    System.IO.File.Copy(transaction.FileInfo.FullName,
                        System.IO.Path.Combine(Settings.ApplicationConfiguration.Directories.ExportCopyLocation, transaction.FileInfo.Name));

                    Service.Logger.Info("File Copied to " + System.IO.Path.Combine(Settings.ApplicationConfiguration.Directories.ExportCopyLocation, transaction.FileInfo.Name));
                }
                catch (Exception ex)
                {
                    Service.Logger.Warn("Export file copy failed!\n" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Copies every imported file to the optional FileCopyLocation, overwriting an existing
        /// copy. Only IOException is caught here; any other exception propagates to the per-file
        /// handler in ProcessFile and skips the later steps.
        /// </summary>
        private void ProcessFileCopyLocation(System.IO.FileInfo fileInfo)
        {
            if (!string.IsNullOrEmpty(Settings.ApplicationConfiguration.Directories.FileCopyLocation))
            {
                try
                {
                    System.IO.File.Copy(fileInfo.FullName,
                        System.IO.Path.Combine(Settings.ApplicationConfiguration.Directories.FileCopyLocation, fileInfo.Name), true);
                }
                catch (IOException)
                {
                    Service.Logger.Error(" Error copying " + fileInfo.Name + " to " +
                                         Settings.ApplicationConfiguration.Directories.FileCopyLocation);
                }
            }
        }


        /// <summary>
        /// Copies void-type transactions to the optional VoidLocation without overwriting; failures
        /// are only logged as warnings.
        /// </summary>
        private void ProcessVoidLocation(Entities.Transaction transaction)
        {
            if (!string.IsNullOrEmpty(Settings.ApplicationConfiguration.Directories.VoidLocation) && transaction != null && transaction.FileType == FileType.Void)
            {
                try
                {
                    System.IO.File.Copy(transaction.FileInfo.FullName, System.IO.Path.Combine(Settings.ApplicationConfiguration.Directories.VoidLocation, transaction.FileInfo.Name));    
                }
                catch (Exception ex)
                {
                    Service.Logger.Warn("Void file copy failed : " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Chooses the destination folder from the transaction and the configuration, then hands
        /// off to MoveFile. The branches are tested in order and the first match wins; a null
        /// transaction always ends in ProcessedLocation.
        /// </summary>
        private void MoveProcessedFile(cyveNex.Entities.Transaction transaction, System.IO.FileInfo fileInfo)
        {
            try
            {
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Moving File: {0}",
                    fileInfo.Name));
                if (transaction != null)
                {
                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "ExportCommand: {0}",
                        transaction.ExportCommand));
                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "HasExportTag: {0}",
                        transaction.HasExportTag));
                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "FileType: {0}",
                        transaction.FileType.ToString()));
                }

                
                string targetLocation = null;
                Service.Logger.Info("Moving file: " + fileInfo.Name);            
                // Export-type transactions always go to ExportLocation.
                if (transaction != null && transaction.FileType == FileType.Export)
                {
                    targetLocation = Settings.ApplicationConfiguration.Directories.ExportLocation;
                    
                }
                else if (transaction != null && transaction.ExportCommand && transaction.HasExportTag && transaction.BookingFiles.Any(x => transaction.FileType == FileType.Normal)) 
                {           
                    // Reached when an export command and an export tag are both set, the
                    // transaction has at least one booking file, and its file type is Normal.
                    targetLocation = Settings.ApplicationConfiguration.Directories.ExportLocation;           
                }
                else if (transaction != null && Settings.ApplicationConfiguration.GDS.GDSType == "1A" &&
                         transaction.ExportCommand && (Settings.ApplicationConfiguration.GDSConfig as Settings.AmadeusSettings).ExportOnCommand)
                {
                    // Applies only to GDS type "1A", when the transaction carries an export
                    // command and the GDS settings enable export on command.
                    targetLocation = Settings.ApplicationConfiguration.Directories.ExportLocation;
                }
                else
                {
                    // Everything else, including a null transaction, is filed as processed.
                    targetLocation = Settings.ApplicationConfiguration.Directories.ProcessedLocation;
                }            

                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Target: {0}",
                    targetLocation));
                Service.Logger.Info("Target Location: " + targetLocation);
                MoveFile(fileInfo, targetLocation);

            }
            catch
            {
                // Rethrowing leaves any failure to the per-file handler in ProcessFile, which logs
                // it; the completion message below is then not written.
                throw;
            }
            Service.Logger.Info(string.Format(CultureInfo.InvariantCulture, "File {0} completed!", fileInfo.Name));
        }

        /// <summary>
        /// Moves the input file to targetLocation. If that fails for any reason, it tries once more
        /// into ErrorLocation; if the second move also fails, the error is logged and the file
        /// stays in the input folder, to be listed again on the next tick.
        /// </summary>
        private void MoveFile(System.IO.FileInfo fileInfo, string targetLocation)
        {
            if (fileInfo == null)
            {
                return;
            }
            try
            {
                string fileName;

                // Month subfolders apply only when the target equals the configured processed or
                // error folder by plain string comparison, so export moves never get one.
                if (targetLocation == Settings.ApplicationConfiguration.Directories.ProcessedLocation ||
                    targetLocation == Settings.ApplicationConfiguration.Directories.ErrorLocation)
                {
                    if (Settings.ApplicationConfiguration.Directories.MonthFolders)
                    {
                        // yyyyMM gives a six-digit folder name, four digits for the year and two
                        // for the month. It is taken from the local clock at move time, not from
                        // the file's dates.
                        var monthLocation = DateTime.Now.ToString("yyyyMM", CultureInfo.InvariantCulture);
                        if (!Directory.Exists(System.IO.Path.Combine(targetLocation, monthLocation)))
                        {
                            try
                            {
                                Directory.CreateDirectory(System.IO.Path.Combine(targetLocation, monthLocation));
                            }
                            catch (Exception ex)
                            {
                                // A failed creation is only traced. The path below still points
                                // into the month folder, so the move then fails and the catch
                                // sends the file to ErrorLocation.
                                Trace.WriteLine(ex.Message);
                            }                        
                        }
                        targetLocation = System.IO.Path.Combine(targetLocation, monthLocation);
                    }
                }
                fileName = AddFilePrefix(fileInfo.Name);
                // The prefix is added first and the name is then de-duplicated against the final
                // folder, so the uniqueness check sees the name that will actually be used.
                fileName = System.IO.Path.GetFileName(GetUniqueFileName(System.IO.Path.Combine(targetLocation, fileName)));

                Service.Logger.Info(fileInfo.Name + " moving to " + System.IO.Path.Combine(targetLocation, fileName));
                // The source path is rebuilt from FileLocation and the bare name, so it assumes
                // the file sits directly in the configured input folder. GetFiles ensures this by
                // listing only the top directory.
                System.IO.File.Move(System.IO.Path.Combine(Settings.ApplicationConfiguration.Directories.FileLocation, fileInfo.Name),
                    System.IO.Path.Combine(targetLocation, fileName));
                Service.Logger.Info(fileInfo.Name + " moved to " + System.IO.Path.Combine(targetLocation, fileName));
            }
            catch (Exception ex)
            {
                try
                {
                    // The fallback uses the same prefix and uniqueness rules as the first attempt,
                    // but no month folder.
                    var fileName = AddFilePrefix(fileInfo.Name);
                    fileName = System.IO.Path.GetFileName(GetUniqueFileName(System.IO.Path.Combine(Settings.ApplicationConfiguration.Directories.ErrorLocation,
                        fileName)));
                    Service.Logger.Warn(string.Format(CultureInfo.InvariantCulture, "{0} moving to {1}\\{2}", fileInfo.Name, Settings.ApplicationConfiguration.Directories.ErrorLocation, fileName));
                    System.IO.File.Move(System.IO.Path.Combine(Settings.ApplicationConfiguration.Directories.FileLocation, fileInfo.FullName),
                        System.IO.Path.Combine(Settings.ApplicationConfiguration.Directories.ErrorLocation, fileName));
                    Service.Logger.Error("Cannot process file " + fileInfo + " moved to " + System.IO.Path.Combine(Settings.ApplicationConfiguration.Directories.ErrorLocation, fileName) + Environment.NewLine + "Error message: " + ex.Message);
                }
                catch (Exception exc)
                {
                    Service.Logger.Error("Cannot process or move file " + fileInfo + Environment.NewLine + exc.Message);
                }
            }
        }

        /// <summary>
        /// Inserts a counter in parentheses before the extension until no file of that name exists.
        /// For C:\out\a.txt with a.txt and a(1).txt present, it tries a(1).txt and returns
        /// a(2).txt; the counter is always built from the original base name, never stacked.
        /// </summary>
        private string GetUniqueFileName(string fileName)
        {
            var ext = System.IO.Path.GetExtension(fileName);
            var folder = System.IO.Path.GetDirectoryName(fileName);
            var file = System.IO.Path.Combine(folder, System.IO.Path.GetFileNameWithoutExtension(fileName));
            var cnt = 0;
            while (System.IO.File.Exists(fileName))
            {
                cnt += 1;
                fileName = string.Format("{0}({1}){2}", file, cnt, ext);
            }
            return fileName;
        }

        private string AddFilePrefix(string fileName)
        {
            
            if (Settings.ApplicationConfiguration.Directories.PrefixDateOnFileName)
            {
                // The prefix uses local time and ends with an underscore, so a.txt becomes a name
                // of the form yyyyMMdd_HHmmss_a.txt.
                var prefix = DateTime.Now.ToString("yyyyMMdd_HHmmss_", CultureInfo.InvariantCulture);
                return prefix + fileName;
            }
            else
            {
                return fileName;
            }
            
        }

        /// <summary>
        /// Decides whether a transaction is exported as JSON. With an empty account-code list,
        /// every transaction passes. Otherwise at least one booking file's client code must exactly
        /// match a list entry, with the default case-sensitive string comparison.
        /// </summary>
        private bool Export2JSON(cyveNex.Entities.Transaction transaction)
        {
            if (Settings.ApplicationConfiguration.Options.AccountCodeImportList.Count() > 0)
            {
                return transaction.BookingFiles.Any(x => Settings.ApplicationConfiguration.Options.AccountCodeImportList.Contains(x.FileData.ClientCode));
            }
            else
            {
                return true;
            }
        }

    }
}
