/*
 * Runs Perforce syncs and checkouts, using a service interface for changelists, edits, fstat and
 * reconcile and a raw P4 connection for sync commands that need to be cancellable. A sync request
 * is a SyncItem holding ten groups of paths. Requests wait in syncQueue, and a single background
 * worker drains it: each group is synced by SyncLocation, and the newest submitted changelist for
 * that group goes into a SyncResult at the same index, which is then appended to resultQueue.
 * Progress text, remaining work, clobber prompts and errors go to syncWindow, which the completion
 * handler closes. Checkouts run on a second worker and go into a pending changelist that
 * SetupChangelist reuses or creates.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.IO;
using Perforce.P4;
using BuildTeamTool.Properties;
using RSG.Interop.Perforce;
using RSG.Base.Logging;

namespace BuildTeamTool
{
    /// <summary>
    /// Which build a request belongs to; the sync worker copies it from each SyncItem onto its
    /// SyncResult, and both default to Base.
    /// </summary>
    public enum SyncTarget
    {
        Base,
        TU,
        DLC,
    };

    /// <summary>
    /// Newest submitted changelist per group, indexed like SyncItem.ToSync; a slot stays -1 when
    /// its group was empty, nothing in it synced cleanly, no submitted change matched, or the sync
    /// was cancelled first.
    /// </summary>
    public class SyncResult
    {
        public SyncResult()
        {
            Results = new List<int>();
            // Ten slots to match SyncItem's ten groups, so Results[i] reports on ToSync[i].
            for (int i = 0; i < 10; i++)
            {
                Results.Add(-1);
            }
            Target = SyncTarget.Base;
        }
        public SyncTarget Target { get; set; }
        public List<int> Results { get; set; }
    }

    /// <summary>
    /// One sync request: groups of paths synced one group at a time, in index order, with empty
    /// groups skipped.
    /// </summary>
    public class SyncItem
    {
        public SyncItem()
        {
            ToSync = new List<List<string>>();
            
            // Every slot starts as an empty list, so callers assign groups by index without having
            // to add them first.
            for (int i = 0; i < 10; i++)
            {
                ToSync.Add(new List<string>());
            }
            // When true, every sync command for this item gets "-f".
            isForced = false;
            Target = SyncTarget.Base;
        }

        public SyncTarget Target { get; set; }
        public List<List<string>> ToSync { get; set; }
        public bool isForced { get; set; }
    }

    /// <summary>
    /// Runs syncs and checkouts on background workers. The sync queue and the result queue are
    /// plain lists shared between the UI thread and the worker; the worker, AddItemToSyncQueue and
    /// the cancels take the sync queue under its lock.
    /// </summary>
    public class PerforceHandler
    {
        /// <summary>
        /// Must be set before any sync or sync-queue call; it receives status, description, prompts
        /// and errors, and is closed when the sync worker finishes.
        /// </summary>
        public PerforceSyncWindow syncWindow;
        /// <summary>
        /// The sync command currently running, kept so ShutdownSync can cancel it by id; the worker
        /// resets it to null before each queued item.
        /// </summary>
        public P4Command _currentCmd;
        /// <summary>
        /// Created when the sync worker starts and cleared when it completes; the raw sync commands
        /// and the per-group changelist query run through it.
        /// </summary>
        public P4 _curConnection;

        private readonly IPerforceService2 _perforce;
        private readonly ILog _log;

        private readonly string CONTEXT = "PerforceHandler";

        /// <summary>
        /// Separate workers, so a checkout only waits on CheckoutWorker's status and can run while
        /// a sync does.
        /// </summary>
        private readonly PerforceWorker SyncWorker = new PerforceWorker();
        private readonly PerforceWorker CheckoutWorker = new PerforceWorker();

        /// <summary>
        /// Pending sync requests, taken from the front by Worker_Sync; the list itself is also the
        /// lock object.
        /// </summary>
        public List<SyncItem> syncQueue = new List<SyncItem>();
        /// <summary>
        /// Gets one SyncResult for each item the worker takes, including an item cut short by
        /// cancellation.
        /// </summary>
        public List<SyncResult> resultQueue = new List<SyncResult>();

        /// <summary>
        /// Pending changelist used for checkouts and reconcile; -1 until SetupChangelist creates
        /// one, and -1 again if that creation fails.
        /// </summary>
        public int HandlerChangelist = -1;

        public PerforceHandler(IPerforceService2 perforceInstance, ILog log)
        {
            _perforce = perforceInstance;
            _log = log;
        }

        /// <summary>
        /// Returns the new changelist number, or -1 when creation fails; only success is logged.
        /// </summary>
        public int CreateChangelist(string Description)
        {
            _log.MessageCtx(CONTEXT, "Creating new changelist with description {0}", Description);
            PerforceResult<int> createResult = _perforce.CreatePendingChangelist(Description);

            if (createResult.Success)
            {
                _log.MessageCtx(CONTEXT, "Changelist Creation Successfully CL: {0}", createResult.Result);
                return createResult.Result;
            }
            else
            {
                return -1;
            }
        }


        /// <summary>
        /// Opens the files for edit in the given changelist, after resolving the paths through
        /// "where". Messages with the matched error code are cut at "- can't change" to recover the
        /// file path, so "//depot/a.txt - can't change ..." yields "//depot/a.txt". Those paths are
        /// fstat'd, and the ones whose action is delete are run through "edit" again on a fresh raw
        /// connection.
        /// </summary>
        public void CheckoutFiles(List<string> FilesToCheckOut,int changelist)
        {
            _log.MessageCtx(CONTEXT, "Checking out files");

            FileSpec[] locationFiles = GetFilesSpecsFromList(FilesToCheckOut);
            PerforceResult ret = _perforce.Edit(changelist, locationFiles);

            string[] failedEdits = ret.Messages
                .Where(e => e.ErrorCode == 301996322)
                .Select(e => e.Message.Split(new[] { "- can't change" }, StringSplitOptions.None).First().Trim())
                .ToArray();

            //We failed to edit some files. See if they are deleted in which case open them for edit again.
            FileMetaData[] InvalidFileData = _perforce.Fstat(failedEdits);

            if (InvalidFileData.Length > 0)
            {
                if (InvalidFileData.Any(e => e.Action == Perforce.P4.FileAction.Delete))
                {
                    string[] DeletedFiles = InvalidFileData
                        .Where(e => e.Action == Perforce.P4.FileAction.Delete)
                        .Select(e => e.DepotPath.Path)
                        .ToArray();
                    if (DeletedFiles.Length > 0)
                    {
                        P4 conn = _perforce.CreateConnection().P4;
                        conn.Run("edit", DeletedFiles);
                    }
                }
            }
        }

        /// <summary>
        /// True when fstat returns any record for the path; the options ask for at most one record,
        /// so a broad wildcard path returns no more than a single entry.
        /// </summary>
        public bool DoesLocationExist(string location)
        {
            var metaDataOptions = new GetFileMetaDataCmdOptions(
                                                    Perforce.P4.GetFileMetadataCmdFlags.None,
                                                    null,
                                                    null,
                                                    1,
                                                    null, null, null);

            if (_perforce.Fstat(metaDataOptions, new[] { location }).Count() > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Runs "sync -f" on one file through the current connection and returns every error
        /// message; an empty list means it synced. Each P4Exception in the NextError chain adds one
        /// message.
        /// </summary>
        public List<string> ForceSyncFile(string file)
        {
            List<string> listOfErrors = new List<string>();
            syncWindow.UpdateStatusBar("Force Syncing " + file);
            P4CommandResult syncCMDresult = null;
            try
            {
                P4Command syncCMD = new P4Command(_curConnection.Connection, "sync", true, new[] { "-f", file });
                // Stored so ShutdownSync can cancel this command too.
                _currentCmd = syncCMD;
                syncCMDresult = syncCMD.Run();
            }
            catch (P4Exception p4exception)
            {
                for (P4Exception ex = p4exception; ex != null; ex = ex.NextError)
                {
                    listOfErrors.Add(ex.Message);
                }
                return listOfErrors;
            }
            if (syncCMDresult != null)
            {
                if (!(syncCMDresult.Success))
                {
                    foreach (P4ClientError p4Error in syncCMDresult.ErrorList)
                    {
                        listOfErrors.Add(p4Error.ErrorMessage);
                    }
                }
            }
            return listOfErrors;
        }

        /// <summary>
        /// Syncs each path of one group in turn and returns the highest submitted changelist found
        /// for the group, or -1. After a path syncs with no reported errors, the newest submitted
        /// change across all of the group's specs is queried. For example, if "//depot/a/..." and
        /// "//depot/b/..." both sync and the newest change under them is 1200, the result is 1200.
        /// A path with errors skips the query, but another path in the group can still set the
        /// value.
        /// </summary>
        public int SyncLocation(List<string> location, bool isForced, SyncTarget curTarget)
        {
            string[] syncItems = location.ToArray();
            // Built from the unescaped names and used only for the changelist query, not for the
            // syncs.
            FileSpec[] locationFiles = _perforce.GetFileSpecs(syncItems);
            int syncedmax = -1;

            foreach (string syncLocation in location)
            {
                // "@" is a revision specifier in Perforce paths, so it is escaped as %40 before a
                // local name is used.
                string fixedFileName = FixFileNameForPerforce(syncLocation);

                // Blank entries are skipped and produce neither a sync nor an error.
                if (String.IsNullOrWhiteSpace(fixedFileName))
                {
                    continue;
                }

                syncWindow.UpdateStatusBar("Syncing " + fixedFileName);

                // Does the location exist?
                bool exists = DoesLocationExist(fixedFileName);
                if (exists)
                {
                    List<string> curSyncCommandOptions = new List<string>();
                    if (isForced)
                    {
                        curSyncCommandOptions.Add("-f");
                    }
                    curSyncCommandOptions.Add(fixedFileName);

                    List<string> PrintOutput = new List<string>();
                    List<string> syncCMDerrorList = new List<string>();
                    List<string> syncCMDClobberList = new List<string>();
                    P4CommandResult syncCMDresult = null;
                    try
                    {
                        P4Command syncCMD = new P4Command(_curConnection.Connection, "sync", true, curSyncCommandOptions.ToArray());
                        _currentCmd = syncCMD;
                        // Exceptions are collected instead of thrown, so the remaining paths in
                        // the group are still synced.
                        syncCMDresult = syncCMD.Run();
                    }
                    catch (P4Exception p4exception)
                    {
                        for (P4Exception ex = p4exception; ex != null; ex = ex.NextError)
                        {
                            syncCMDerrorList.Add(ex.Message);
                        }
                    }

                    // An error may have occurred, but it may also have been possible to perform a partial sync
                    if ((syncCMDresult != null && !syncCMDresult.Success) || syncCMDerrorList.Count > 0)
                    {
                        // Becomes true only if there were clobber errors and the user agreed to
                        // overwrite those files.
                        bool CanForceSync = false;

                        //there may have been no p4exceptions here - the command ran fine on technical standards but has
                        //failed p4 checks. (i.e. already editing file). We want to handle this
                        if (syncCMDerrorList.Count == 0)
                        {
                            // The result's error list is read only when no exception was caught.
                            foreach (P4ClientError p4Error in syncCMDresult.ErrorList)
                            {
                                syncCMDerrorList.Add(p4Error.ErrorMessage);
                            }
                        }
                        
                        foreach(string err in syncCMDerrorList)
                        {
                            // The prefix is removed to leave the file, e.g. "Can't clobber
                            // writable file C:\ws\a.txt" gives "C:\ws\a.txt".
                            if (err.StartsWith("Can't clobber writable file"))
                            {
                                syncCMDClobberList.Add(err.Replace("Can't clobber writable file", "").Trim());
                            }
                        }
                        
                        if (syncCMDClobberList.Count > 0)
                        {
                            // One prompt covers all writable files of this path.
                            CanForceSync = syncWindow.PromptForOverwrite(syncCMDClobberList);
                        }

                        if (CanForceSync)
                        {
                            foreach (string errorFile in syncCMDClobberList)
                            {
                                // The force sync's own errors replace the clobber message for that
                                // file.
                                foreach (string outputs in ForceSyncFile(FixFileNameForPerforce(errorFile)))
                                {
                                    PrintOutput.Add(outputs);
                                }
                            }
                        }

                        foreach (String err in syncCMDerrorList)
                        {
                            // When the user agreed, clobber messages are left out, so a clean
                            // force sync leaves PrintOutput empty and the path counts as synced.
                            if (!(CanForceSync && err.StartsWith("Can't clobber writable file")))
                            {
                                PrintOutput.Add(err);
                            }
                        }

                        // Nothing is shown when every error was resolved by force syncing.
                        if (PrintOutput.Count > 0)
                        {
                            syncWindow.ErrorsDuringSync(PrintOutput);
                        }
                    }

                    // Skipped after errors or once cancellation is requested, so a cancelled or
                    // failed path never raises the returned changelist.
                    if (PrintOutput.Count == 0 && !(SyncWorker.worker.CancellationPending))
                    {

                        // The single newest submitted change, limited to this group's file specs.
                        ChangesCmdOptions options = new ChangesCmdOptions(ChangesCmdFlags.None, null, 1, ChangeListStatus.Submitted, null, 0);


                        IList<Changelist> result = _curConnection.Repository.GetChangelists(options, locationFiles);

                        // No submitted change may match the specs; the group then keeps its value.
                        Changelist newest = result.FirstOrDefault();
                        if (newest != null && newest.Id > syncedmax)
                        {
                            syncedmax = newest.Id;
                        }
                    }
                }
                else
                {
                    List<string> PrintOutput = new List<string>();
                    PrintOutput.Add(string.Format("Location {0} does not exist", fixedFileName));
                    syncWindow.ErrorsDuringSync(PrintOutput);
                }
            }
            return syncedmax;
        }


        /// <summary>
        /// Disposes the service the other methods depend on, so call it last.
        /// </summary>
        public void shutDown()
        {
            if (_perforce != null)
            {
                _perforce.Dispose();
            }

        }

        /// <summary>
        /// Drops queued requests but lets the running one finish; with the queue empty, the
        /// description is redrawn as empty.
        /// </summary>
        public void CancelSync()
        {
            lock (this.syncQueue)
            {
                this.syncQueue.Clear();
            }
            GenerateUpdateDescription();
            
        }

        /// <summary>
        /// Clears the queue first so the worker's outer loop ends, then requests cancellation,
        /// which the worker checks after each group and SyncLocation checks before its query.
        /// Finally the running p4 command is cancelled by id.
        /// </summary>
        public void ShutdownSync()
        {
            lock (this.syncQueue)
            {
                this.syncQueue.Clear();
            }
            this.SyncWorker.worker.CancelAsync();

            SyncItem abortItem = new SyncItem();
            // Put in group 0 so the redrawn description reads just "Aborting Sync", since the
            // queue is already empty.
            abortItem.ToSync[0] = new List<string>() { "Aborting Sync" };
            GenerateUpdateDescription(abortItem);

            // Null between items, when no command is running.
            if (this._currentCmd != null)
            {
                this._curConnection.Connection.CancelCommand(this._currentCmd.CommandId);
            }
        }

        /// <summary>
        /// Queues the optional request and starts the sync worker if it is idle; the -1 returned is
        /// not a result, which arrives later in resultQueue. A running worker picks up the new item
        /// because its loop checks the count again.
        /// </summary>
        public int GetLatestRevisionAsync(SyncItem toSync=null)
        {
            if (toSync != null)
            {
                this.syncQueue.Add(toSync);
            }

            // The status is checked and set under one lock, so a second request made before the
            // worker runs waits in the queue instead of starting a second worker.
            bool startWorker;
            lock (SyncWorker)
            {
                startWorker = SyncWorker.curStatus == WorkerStatus.IDLE;
                SyncWorker.curStatus = WorkerStatus.RUNNING;
            }
            if (startWorker)
            {
                // A fresh BackgroundWorker each run, so the handlers below are attached only once.
                SyncWorker.worker = new BackgroundWorker();
                _curConnection = _perforce.CreateConnection().P4;
                // RunWorkerAsync is called on the UI dispatcher, so RunWorkerCompleted runs on the
                // UI thread, where the sync window can be closed.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    SyncWorker.worker.DoWork += new DoWorkEventHandler(Worker_Sync);
                    SyncWorker.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunSync_Completed);
                    SyncWorker.worker.WorkerSupportsCancellation = true;
                    SyncWorker.worker.RunWorkerAsync();
                });           
            }
            return -1;
        }

        /// <summary>
        /// Starts a checkout only if the checkout worker is idle; otherwise the request is dropped.
        /// The file list is passed as the worker argument.
        /// </summary>
        public void CheckoutFilesAsync(List<string> FilesToCheckout)
        {
            if (CheckoutWorker.curStatus == WorkerStatus.IDLE)
            {
                CheckoutWorker.worker = new BackgroundWorker();
                Application.Current.Dispatcher.Invoke(() =>
                {
                    CheckoutWorker.worker.DoWork += new DoWorkEventHandler(Worker_Checkout);
                    CheckoutWorker.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunCheckout_Completed);
                    CheckoutWorker.worker.WorkerSupportsCancellation = true;
                    CheckoutWorker.worker.RunWorkerAsync(FilesToCheckout);
                });
            }
        }

        /// <summary>
        /// Maps paths through "where"; on failure it returns an empty array, so the caller's edit
        /// gets no files.
        /// </summary>
        public FileSpec[] GetFilesSpecsFromList(List<string> location)
        {
            FileSpec[] locationFiles = _perforce.GetFileSpecs(location.ToArray());
            PerforceResult WhereResult = _perforce.Where(locationFiles);
            FileSpec[] ret = new FileSpec[0];

            if (WhereResult.Success)
            {
                ret = WhereResult.Files;
            }

            return ret;
        }

        /// <summary>
        /// Lists submitted changes, with full descriptions, that touched the depot path within the
        /// revision range old to new. Perforce ranges include both ends.
        /// </summary>
        public IList<Changelist> GetChangelistsSinceChangelist(String depotLocation, int changelistOld, int changelistNew)
        {
            ChangesCmdOptions options = new ChangesCmdOptions(ChangesCmdFlags.FullDescription, null, -1, ChangeListStatus.Submitted, null, 0);

            ChangelistIdVersion prev = new ChangelistIdVersion(changelistOld);
            ChangelistIdVersion now = new ChangelistIdVersion(changelistNew);

            VersionRange vr = new VersionRange(prev, now);

            FileSpec fileSpec = new FileSpec(new DepotPath(depotLocation), vr);

            return _perforce.CreateConnection().P4.Repository.GetChangelists(options, new[] { fileSpec });
        }

        /// <summary>
        /// Drops the starting changelist from the inclusive range, e.g. old 100 and new 105 with
        /// changes 100, 103 and 105 gives 103 and 105.
        /// </summary>
        public List<KeyValuePair<int, string>> GetChangelistsBetween(String depotLocation, int changelistOld, int changelistNew)
        {
            List<KeyValuePair<int, string>>  ret = new List<KeyValuePair<int, string>>();
            var changelistsSince = GetChangelistsSinceChangelist(depotLocation, changelistOld, changelistNew);
            foreach(var item in changelistsSince)
            {
                if (item.Id != changelistOld)
                {
                    ret.Add(new KeyValuePair<int, string>(item.Id, item.Description));
                }
            }
            return ret;
        }

        public string GetChangelistDescription(int changelist)
        {
            Changelist CLInfo = _perforce.GetChangelist(changelist);

            return CLInfo.Description;          
        }

        /// <summary>
        /// Queues without starting the worker; a running worker picks the item up, otherwise
        /// GetLatestRevisionAsync has to be called. The item's paths are appended to the window's
        /// description.
        /// </summary>
        public void AddItemToSyncQueue(SyncItem newItem)
        {
            lock (this.syncQueue)
            {
                this.syncQueue.Add(newItem);
            }
            AppendUpdateDescription(newItem);
        }

        public string FixFileNameForPerforce(string location)
        {
            // Escapes "@" only; other characters are left as they are.
            return location.Replace("@", "%40");
        }

        /// <summary>
        /// Reconciles the locations into the handler's pending changelist, creating that changelist
        /// first if needed. It runs synchronously on the calling thread.
        /// </summary>
        public void ReconcileShaders(List<string> locations)
        {
     
            Global._utilities.UpdateStatusTextOnMainWindow("Reconciling Locations");
            SetupChangelist();
    
            FileSpec[] specs = _perforce.GetFileSpecs(locations.ToArray());

            var options = new ReconcileCmdOptions(ReconcileFilesCmdFlags.None, HandlerChangelist);

            _perforce.Reconcile(options, specs);

            Global._utilities.UpdateStatusTextOnMainWindow("Reconciling Complete");

        }

        /// <summary>
        /// Setting the status back to idle lets the next GetLatestRevisionAsync start a new worker
        /// with a new connection.
        /// </summary>
        private void worker_RunSync_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            SyncWorker.complete = true;
            SyncWorker.curStatus = WorkerStatus.IDLE;
            _curConnection = null;

            this.syncWindow.CloseDownWindow(syncWindow);
        }

        /// <summary>
        /// Resetting the status lets the next CheckoutFilesAsync start.
        /// </summary>
        private void worker_RunCheckout_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            CheckoutWorker.complete = true;
            CheckoutWorker.curStatus = WorkerStatus.IDLE;

            Global._utilities.UpdateStatusTextOnMainWindow("Checkout Complete");
        }

        private void Worker_Sync(object sender, DoWorkEventArgs e)
        {
            
            // The count is read outside the lock and checked again inside it before the take.
            while (syncQueue.Count > 0)
            {
                _currentCmd = null;
                SyncWorker.curStatus = WorkerStatus.RUNNING;

                SyncItem curSync;
                // The queue can be cleared by a cancel between the count check and the take.
                lock (syncQueue)
                {
                    if (syncQueue.Count == 0)
                    {
                        break;
                    }
                    curSync = syncQueue[0];
                    syncQueue.Remove(curSync);
                }
                // The target is copied, and each group's outcome lands at the same index.
                SyncResult curResult = new SyncResult();
                curResult.Target = curSync.Target;
                for (int i = 0; i < curSync.ToSync.Count; i++)
                {
                    List<string> curItem = curSync.ToSync[i];

                    // The description shows only the work left: groups i to the end of this item,
                    // then the queue. At i=1 of an item with three groups, groups 1 and 2 are
                    // listed.
                    SyncItem updateItem = new SyncItem();
                    for (int j = i; j < curSync.ToSync.Count; j++)
                    {
                        updateItem.ToSync[j] = curSync.ToSync[j];
                    }

                    GenerateUpdateDescription(updateItem);

                    // Empty groups are skipped and leave their slot at -1.
                    if (curItem.Count > 0)
                    {
                        int syncoutcome = SyncLocation(curItem, curSync.isForced, curSync.Target);
                        curResult.Results[i] = syncoutcome; 
                    }

             
                    // Checked after each group, so a cancel takes effect between groups, not
                    // during one.
                    if (SyncWorker.worker.CancellationPending)
                    {
                        e.Cancel = true;
                        // The result is added once, after the loop.
                        break;
                    }
                }

                // The result is kept even when the item was cut short.
                resultQueue.Add(curResult);
            }
        }

        /// <summary>
        /// Replaces the window's description with the given item's non-empty paths followed by
        /// every queued item's paths, one per line.
        /// </summary>
        private void GenerateUpdateDescription(SyncItem curSyncing = null)
        {
            string description = "";

            if (curSyncing != null)
            {
                foreach (List<string> itemList in curSyncing.ToSync)
                {
                    foreach (String item in itemList)
                    {
                        if (!string.IsNullOrEmpty(item))
                        {
                            description = description + item + "\n";
                        }
                    }
                }
            }

            // Taken under the queue's lock, as a sync request can add to it meanwhile.
            lock (this.syncQueue)
            {
                foreach (SyncItem item in this.syncQueue)
                {
                    foreach (List<string> itemList in item.ToSync)
                    {
                        foreach (String curString in itemList)
                        {
                            if (!string.IsNullOrEmpty(curString))
                            {
                                description = description + curString + "\n";
                            }
                        }
                    }
                }
            }

            syncWindow.UpdateDescription(description, false);
        }

        /// <summary>
        /// Adds the item's non-empty paths to the end of the existing description instead of
        /// redrawing it.
        /// </summary>
        private void AppendUpdateDescription(SyncItem toAdd)
        {
            string description = "";

            foreach (List<string> itemList in toAdd.ToSync)
            {
                foreach (String item in itemList)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        description = description + item + "\n";
                    }
                }
            }

            syncWindow.UpdateDescription(description,true);
        }

        /// <summary>
        /// Runs on the background thread; the changelist is made ready before files are opened into
        /// it.
        /// </summary>
        private void Worker_Checkout(object sender, DoWorkEventArgs e)
        {
            List<string> FilesToCheckout = (List<string>)(e.Argument);
            CheckoutWorker.curStatus = WorkerStatus.RUNNING;

            SetupChangelist();
            Global._perforceHandler.CheckoutFiles(FilesToCheckout, HandlerChangelist);
        }

        private void SetupChangelist()
        {
            // A new change is created when none was made yet, or when describe no longer finds the
            // stored one pending because it was submitted or deleted.
            if (HandlerChangelist == -1 || _perforce.Describe(new DescribeCmdOptions(DescribeChangelistCmdFlags.None, -1, -1), new List<int>() { HandlerChangelist }).Result.Count(c => c.Pending) == 0)
            {
                // If creation fails this stores -1, so the next call tries again.
                int newChangelist = Global._perforceHandler.CreateChangelist("Build Update");
                HandlerChangelist = newChangelist;
            }
        }
    }

    /// <summary>
    /// Pairs a BackgroundWorker with a status; curStatus is what the handler checks to decide
    /// whether to start a new run, and complete is set by the completion handlers.
    /// </summary>
    public class PerforceWorker
    {
        public bool complete { get; set; }
        public WorkerStatus curStatus { get; set; }
        public BackgroundWorker worker { get; set; }

        public PerforceWorker()
        {
            complete = false;
            curStatus = WorkerStatus.IDLE;
            worker = new BackgroundWorker();
        }
    }
}
