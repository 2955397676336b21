/*
 * Drives the tool's buttons: it queues branch syncs, builds the prebuild bug report as an email or
 * a text file, and runs ordered builds of executables, scripts, shaders and execution objects. For
 * the report, GetBugInformationFromPerforceCLReferences collects changelists from the gap between
 * each sync button's old and new numbers, plus any extra ones typed in, and keeps the bugs
 * recorded as fixed by them. One of the two generators then formats those bugs. For builds,
 * GetBuildItems turns column selections into compiler objects and CompileListOfShadersAndExes runs
 * them and shows the result. Status text and dialogs are sent to the UI thread through the
 * dispatcher.
 */
namespace BuildTeamTool
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Diagnostics;
    using System.Windows;
    using System.Text.RegularExpressions;

    using RSG.Editor;
    using RSG.Editor.Controls;
    using RSG.Interop.Bugstar;

    public class ButtonOperators
    {
        /// <summary>
        /// Helper used only to check whether a log file is locked before it is moved to the backup
        /// folder.
        /// </summary>
        public FileOperators fileOps = new FileOperators();
        /// <summary>
        /// One compiler helper serves every build from this instance, so the stop flag set through
        /// SetStopCompile also applies to any build that is running.
        /// </summary>
        public CompilerOperators CompilerOps = new CompilerOperators();

        #region Sync Button Ops
        /// <summary>
        /// Holds the open sync window, or null. While it is set, new sync requests go to the shared
        /// queue instead of opening another window.
        /// </summary>
        public PerforceSyncWindow p4SyncWindow;

        /// <summary>
        /// Stores the new window in p4SyncWindow before showing it, so a SyncBranch call made after
        /// this returns adds to the queue and does not open a second window.
        /// </summary>
        private PerforceSyncWindow NewP4SyncQueueWindow(SyncItem SyncItemList, ButtonOperators BOps)
        {
            PerforceSyncWindow newWindow = new PerforceSyncWindow(SyncItemList, BOps);
            p4SyncWindow = newWindow;
            newWindow.Show();
            return newWindow;
        }

        public void SyncBranch(SyncItem syncReference)
        {
            // With a window open, the item goes straight into the shared queue. Otherwise the item
            // is handed to a new window's constructor.
            if (p4SyncWindow != null)
            {
                Global._perforceHandler.AddItemToSyncQueue(syncReference);
            }
            else //if there is no open sync window, create one and add the queue to it
            {
                NewP4SyncQueueWindow(syncReference, this);
            }
        }

        public void ClearSyncWindowRef()
        {
            // Until this is called, SyncBranch keeps treating the window as open and sends items
            // to the shared queue, whether or not anything is showing.
            p4SyncWindow = null;
        }
        #endregion

        public void GeneratePrebuildReport(bool isBase, bool isTU, bool isDLC, List<string> additionalCLs, string type) 
        {
            // Runs the whole report: collect the bugs, then build an email or a text file
            // according to type. Any type other than "Email" or "Text" collects the bugs and
            // produces nothing. The status bar is set before and after.
            UpdateStatusBar("Generating Bugstar Report");     
            List<Bug> buglist = GetBugInformationFromPerforceCLReferences(isBase, isTU, isDLC, additionalCLs);
            // The collector returns null when it finds no bugs, but an empty list when it stops on
            // a -1 range. Both give the same "Zero results returned." message.
            if (buglist != null)
            {
                if (buglist.Count > 0)
                {
                    if (type == "Email")
                    {
                        StringBuilder SBEmail = this.PrebuildReportEmailGenerator(buglist, isBase, isTU, isDLC);
                        Microsoft.Office.Interop.Outlook.Application Outlook = new Microsoft.Office.Interop.Outlook.Application();
                        Microsoft.Office.Interop.Outlook.MailItem oMsg = (Microsoft.Office.Interop.Outlook.MailItem)Outlook.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
                        oMsg.To = "prebuild-list@studio.example";
                        // The subject carries only the local time of day as hours and minutes, for
                        // example "Prebuild Updated - 14:05".
                        oMsg.Subject = "Prebuild Updated - " + DateTime.Now.TimeOfDay.ToString(@"hh\:mm");
                        oMsg.BodyFormat = Microsoft.Office.Interop.Outlook.OlBodyFormat.olFormatHTML;
                        oMsg.HTMLBody = SBEmail.ToString();
                        try
                        {
                            // Display(false) opens the draft without blocking, leaving the user to
                            // review and send it. A failure here is only written to the console.
                            oMsg.Display(false);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine((ex.InnerException ?? ex).ToString());
                        }
                    }
                    if (type == "Text")
                    {
                        StringBuilder SBText = this.PrebuildReportTextGenerator(buglist, isBase, isTU, isDLC);
                        // Report.txt sits next to the executable and is overwritten on each run.
                        // It is then opened with the shell's default program for .txt files.
                        string reportFile = System.IO.Path.Combine(Global._utilities.CURRENTEXELOCATION, "Report.txt");
                        using (var file = new StreamWriter(reportFile))
                        {
                            file.Write(SBText.ToString());
                        }
                        System.Diagnostics.Process.Start(new ProcessStartInfo(reportFile) { UseShellExecute = true });
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("Zero results returned.");
                }   
            }
            else 
            { 
                System.Windows.MessageBox.Show("Zero results returned.");
            }
            UpdateStatusBar("Finished Bugstar Report");
        }

        /// <summary>
        /// creates an ordered list from the first, second and third item lists passed in 
        /// </summary>
        public List<ICompilingObject> GetBuildItems(List<string> FirstItemsList, List<string> SecondItemsList, List<string> ThirdItemsList)
        {
            // Column order sets list order: all first-column names, then second, then third. Each
            // name takes the first item of that column with the same name. Names with no match are
            // skipped. An object already in the list, as IndexOf judges equality, is not added
            // again. For example, first ["A"] and third ["A","B"] give [A, B] when both A entries
            // yield equal objects.
            List<ICompilingObject> CompilerList = new List<ICompilingObject>();

            foreach (string itemName in FirstItemsList)
            {
                // Each name list is matched only against its own column, so a name taken from the
                // first column is never looked up in the second or third.
                foreach (CompilerItem item in Global._toolSettings.CompilerTab.FirstColumn.Items)
                {
                    if (item.Name == itemName)
                    {
                        ICompilingObject itemtocompile = CompilerOps.GetCompilerObjectFromItem(item);
                        if (CompilerList.IndexOf(itemtocompile) >= 0)
                        {
                            break;
                        }
                        CompilerList.Add(itemtocompile);
                        break;
                    }
                }
            }

            foreach (string itemName in SecondItemsList)
            {
                foreach (CompilerItem item in Global._toolSettings.CompilerTab.SecondColumn.Items)
                {
                    if (item.Name == itemName)
                    {
                        ICompilingObject itemtocompile = CompilerOps.GetCompilerObjectFromItem(item);
                        if (CompilerList.IndexOf(itemtocompile) >= 0)
                        {
                            break;
                        }
                        CompilerList.Add(itemtocompile);
                        break;
                    }
                }
            }

            foreach (string itemName in ThirdItemsList)
            {
                foreach (CompilerItem item in Global._toolSettings.CompilerTab.ThirdColumn.Items)
                {
                    if (item.Name == itemName)
                    {
                        ICompilingObject itemtocompile = CompilerOps.GetCompilerObjectFromItem(item);
                        if (CompilerList.IndexOf(itemtocompile) >= 0)
                        {
                            break;
                        }
                        CompilerList.Add(itemtocompile);
                        break;
                    }
                }
            }
            return CompilerList;
        }


        /// <summary>
        /// Compiles a list of shaders and exe files
        /// </summary>
        public bool CompileListOfShadersAndExes(string Flag, List<ICompilingObject> CompilerList)
        {
            // Log folder under the executable's location. It is created up front so the log
            // directory offered in the error dialog exists.
            string LogLocation = System.IO.Path.Combine(Global._utilities.CURRENTEXELOCATION, "LogFolder");
            if (!Directory.Exists(LogLocation))
            {
                Directory.CreateDirectory(LogLocation);
            }
            
            // Clears any earlier stop request so that a cancelled build does not also stop this
            // one.
            SetStopCompile(false);

            // OrderBy is a stable sort, so objects with equal objectweight keep the order
            // GetBuildItems gave them.
            var orderedList = CompilerList.OrderBy(o => o.objectweight).ToList();

            List<string> ErrorList = new List<string>();
            // Reset for each build, so the outcome shown covers only this run.
            listOfErrors = new List<string>();

            if (orderedList.Any())
            {
                ErrorList.AddRange(CompileListOfObjects(Flag, orderedList));
            }

            Global._log.MessageCtx("Button Operators", "Clearing duplicate errors");
            // Identical error strings from different objects collapse into one. For example,
            // ["A","A","User Cancelled Build"] becomes ["Error(s) found in process A", "User
            // Cancelled Build"] after the prefixing below.
            ErrorList = ErrorList.Distinct().ToList();
            foreach (string ErrorString in ErrorList)
            {
                // The cancel marker is passed through without the process prefix so the dialog
                // shows it as written.
                if (ErrorString != "User Cancelled Build")
                {
                    this.listOfErrors.Add("Error(s) found in process " + ErrorString);
                }
                else
                {
                    this.listOfErrors.Add(ErrorString);
                }
            }
            
            // With no errors, the list holds only "Build Complete", and DisplayBuildErrors shows
            // the success box in that case.
            if (ErrorList.Count == 0)
            {
                this.listOfErrors.Add("Build Complete");
            }

            Global._log.MessageCtx("Button Operators", "Build finished clearing output window");
            // The output window is removed before the outcome dialog is shown. The build buttons
            // are queued to re-enable afterwards.
            CompilerOps.RemoveOutputWindow();

            Global._log.MessageCtx("Button Operators", "Build finished displaying build outcome");
            DisplayBuildErrors(this.listOfErrors, LogLocation);
            EnableBuildButtons();

            return false;
        }

        public void SetStopCompile(bool stopCompile)
        {
            CompilerOps.SetStopCompileFlag(stopCompile);
        }

        /// <summary>
        /// moves log files in the current exe location(usually network drive) to a backup folder within the same directory
        /// </summary>
        public void BackupThenClearBuildLogs()
        {
            // Works from the process's current directory, not the executable's location.
            // CreateDirectory also creates LogFolder when it is missing, along with Backup.
            string LogLocation = Directory.GetCurrentDirectory() + "\\LogFolder";
            if (!Directory.Exists(LogLocation + "\\Backup"))
            {
                Directory.CreateDirectory(LogLocation + "\\Backup");
            }

            if (Directory.Exists(LogLocation))
            {
                // Only files directly in LogFolder are moved. The Backup subfolder and its
                // contents are left alone.
                string[] files = Directory.GetFiles(LogLocation);
                foreach (string file in files)
                {
                    FileInfo info = new FileInfo(file);
                    // Locked files, for example logs still being written, stay in place for a
                    // later run.
                    if (!fileOps.IsFileLocked(info) )
                    {
                        try
                        {
                            // Copy with overwrite, then delete. If the copy throws, the original
                            // stays. If only the delete throws, the file ends up in both places.
                            // In either case the error is swallowed and the loop goes on.
                            File.Copy(file, Path.GetDirectoryName(file) + "\\Backup\\" + Path.GetFileName(file), true);
                            File.Delete(file);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        private void DisplayBuildErrors(List<string> errorList, string logDirectory)
        {
            // A single entry is either the success marker or one error. Several entries are joined
            // into one message, one per line. An empty list shows nothing, but
            // CompileListOfShadersAndExes always passes at least one entry.
            if (errorList.Count == 1)
            {
                if (errorList.First() == "Build Complete")
                {
                    // Dialogs are marshalled to the UI thread so this can be called from any
                    // thread.
                    DispatcherHelper.InvokeOnUI(
                        () =>
                        RsMessageBox.Show(
                        Application.Current.MainWindow,
                        "Build completed with no errors",
                        "Build Complete",
                        MessageBoxButton.OK));
                }
                else
                {
                    DispatcherHelper.InvokeOnUI(
                        () =>
                        ShowErrorWindow(errorList.First(), logDirectory));
                }
            }
            else if (errorList.Count >= 1)
            {
                StringBuilder SB = new StringBuilder();
                foreach (string errorItem in errorList)
                {
                    SB.AppendLine(errorItem);
                }
                DispatcherHelper.InvokeOnUI(
                    () =>
                    ShowErrorWindow(SB, logDirectory));
            }
        }

        private void EnableBuildButtons()
        {
            // Queued through BeginInvokeOnUI at Normal priority rather than called directly. The
            // main window must be a BuildMainWindow, or the cast throws.
            DispatcherHelper.BeginInvokeOnUI(
                () =>
                ((BuildMainWindow)(Application.Current.MainWindow)).EnableBuildButtons(),
                System.Windows.Threading.DispatcherPriority.Normal);
        }

        private void ShowErrorWindow(StringBuilder SB, string logDirectory)
        {
            Window Owner = Application.Current.MainWindow;
            // Choosing Yes opens the log directory with the shell. Choosing No just closes the
            // dialog.
            if ((RsMessageBox.Show(Owner, "The Following Error(s) have been observed in the logs: \n" + SB + "\nWould you like to open the log directory?", "CompileError", MessageBoxButton.YesNo)) == MessageBoxResult.Yes)
            {
                Process.Start(new ProcessStartInfo(logDirectory) { UseShellExecute = true });
            }
        }

        private void ShowErrorWindow(string SB, string logDirectory)
        {
            // Single-error form of the dialog above, with the same Yes behaviour.
            if ((RsMessageBox.Show(Application.Current.MainWindow, "The Following Error(s) have been observed in the logs: \n" + SB + "\nWould you like to open the log directory?", "CompileError", MessageBoxButton.YesNo)) == MessageBoxResult.Yes)
            {
                Process.Start(new ProcessStartInfo(logDirectory) { UseShellExecute = true });
            }
        }

        private List<string> CompileListOfObjects(string Flag, IEnumerable<ICompilingObject> orderedList)
        {
            // Relative path, resolved against the process's current directory when the compiler
            // helpers use it.
            string LogLocation = @"LogFolder/";
            List<string> ErrorList = new List<string>();
            bool HasBuiltShaders = false;

            Global._log.MessageCtx("Button Operators", "Running Compile of Objects");

            // Objects run one at a time in the given order. An error in one object is recorded and
            // does not stop the ones after it.
            foreach (ICompilingObject currentObject in orderedList)
            {
                string listError = null;
                Global._log.MessageCtx("Button Operators", "Compiling {0}", currentObject.processName);
                // Dispatch compares the exact runtime type, so an object of a subclass of these
                // types matches no branch, is skipped, and adds no error.
                if (currentObject.GetType() == typeof(CompilerObject))
                {
                    // found an exe to compile
                    CompilerObject itemToCompile = SetBuildItemCompileTypeFlag(Flag, currentObject as CompilerObject);
                    listError = CompilerOps.CompileSelectedConfiguration(itemToCompile, LogLocation);
                }
                else if (currentObject.GetType() == typeof(ScriptObject))
                {
                    // found a script to compile
                    ScriptObject scriptToCompile = SetScriptItemCompileTypeFlag(Flag, currentObject as ScriptObject);
                    listError = CompilerOps.CompileSelectedScripts(Flag, scriptToCompile, LogLocation);
                }
                else if (currentObject.GetType() == typeof(ShaderObject))
                {
                    HasBuiltShaders = true;
                    // found a shader to compile
                    ShaderObject shaderToCompile = SetShaderItemCompileTypeFlag(Flag, currentObject as ShaderObject);
                    listError = CompilerOps.CompileSelectedShader(Flag, shaderToCompile, LogLocation);
                }
                else if (currentObject.GetType() == typeof(ExecutionObject))
                {
                    // found an execution object to run
                    listError = CompilerOps.CompileSelectedExecutable(currentObject as ExecutionObject, LogLocation);
                }     
                // Each helper returns null or whitespace on success. Anything else counts as one
                // error string.
                if (!string.IsNullOrWhiteSpace(listError))
                {
                    ErrorList.Add(listError);
                }
            }

            // Shader output is reconciled only when at least one shader ran and no object in the
            // whole list failed, including executables and scripts. The configured path goes
            // through variable substitution first. An empty path skips the step.
            if (HasBuiltShaders && ErrorList.Count == 0 && !string.IsNullOrWhiteSpace(Global._toolSettings.CompilerTab.Configuration.ShaderReconcilePath))
            {
                Global._perforceHandler.ReconcileShaders(new List<string> { Global._utilities.SubstituteVariables(Global._toolSettings.CompilerTab.Configuration.ShaderReconcilePath) });
            }

            return ErrorList;
        }

        private CompilerObject SetBuildItemCompileTypeFlag(string Flag, CompilerObject compilerObject)
        {
            // Matches the flag case-insensitively as a substring, unlike the shader and script
            // setters, which need exactly "rebuild". For example, Flag "Rebuild" gives /Rebuild
            // here, while the shader gets "cleanbuild" and the script gets "Build".
            if (Flag.ToLower().Contains("rebuild"))
            {
                compilerObject.compileType = "/Rebuild";
            }
            else
            {
                compilerObject.compileType = "/Build";
            }
            return compilerObject;
        }

        private ShaderObject SetShaderItemCompileTypeFlag(string Flag, ShaderObject shaderItem)
        {
            // Case-sensitive exact match. Any other flag, including empty, gives "cleanbuild".
            if (Flag == "rebuild")
            {
                shaderItem.compileType = "rebuild";
            }
            else
            {
                shaderItem.compileType = "cleanbuild";
            }
            return shaderItem;
        }

        private ScriptObject SetScriptItemCompileTypeFlag(string Flag, ScriptObject scriptItem)
        {
            // Case-sensitive exact match. Any other flag gives "Build".
            if (Flag == "rebuild")
            {
                scriptItem.compileType = "Rebuild";
            }
            else
            {
                scriptItem.compileType = "Build";
            }
            return scriptItem;
        }

        private StringBuilder PrebuildReportEmailGenerator(List<Bug> buglist, bool isBase, bool isTU, bool isDLC)
        {
            UpdateStatusBar("Generating email");
            StringBuilder SB = new StringBuilder();
            // The HTML template is appended as is. The code closes the list, html and body tags at
            // the end, so the template is expected to open them.
            SB.Append(Global._toolSettings.EmailTemplate);

            if (isBase)
            {
                SB.AppendLine("<BR>");
                SB.AppendLine("Base:<BR>");
                // Buttons and SyncDataList are parallel lists read by index. Entries with an empty
                // name, or whose new value is -1, are left out. SyncDataList needs at least as
                // many entries as there are buttons.
                for (int x = 0; x < Global._toolSettings.SyncTab.Buttons.Count; x++)
                {
                    SyncButton syncbutton = Global._toolSettings.SyncTab.Buttons[x];
                    if (!string.IsNullOrEmpty(syncbutton.Name) && Global._toolSettings.BaseSyncData.SyncDataNew.SyncDataList[x] != -1)
                    {
                        SB.AppendLine("&nbsp;" + syncbutton.Name + ": " + Global._toolSettings.BaseSyncData.SyncDataNew.SyncDataList[x].ToString() + " <BR>");
                    }
                }
            }
            if (isTU)
            {
                SB.AppendLine("<BR>");
                SB.AppendLine("TU:<BR>");
                for (int x = 0; x < Global._toolSettings.TUSyncTab.Buttons.Count; x++)
                {
                    SyncButton syncbutton = Global._toolSettings.TUSyncTab.Buttons[x];
                    if (!string.IsNullOrEmpty(syncbutton.Name) && Global._toolSettings.TUSyncData.SyncDataNew.SyncDataList[x] != -1)
                    {
                        SB.AppendLine("&nbsp;" + syncbutton.Name + ": " + Global._toolSettings.TUSyncData.SyncDataNew.SyncDataList[x].ToString() + "<BR>");
                    }
                }
            }
            if (isDLC)
            {
                SB.AppendLine("<BR>");
                SB.AppendLine("DLC:<BR>");
                for (int x = 0; x < Global._toolSettings.DLCSyncTab.Buttons.Count; x++)
                {
                    SyncButton syncbutton = Global._toolSettings.DLCSyncTab.Buttons[x];
                    // Only the DLC section leaves out a button named "tools", compared without
                    // regard to case. The text report has no such filter.
                    if (!string.IsNullOrEmpty(syncbutton.Name) && syncbutton.Name.ToLower() != "tools" && Global._toolSettings.DLCSyncData.SyncDataNew.SyncDataList[x] != -1)
                    {
                        SB.AppendLine("&nbsp;" + syncbutton.Name + ": " + Global._toolSettings.DLCSyncData.SyncDataNew.SyncDataList[x].ToString() + "<BR>");
                    }
                }
            }
            SB.AppendLine("<BR>");
            SB.AppendLine("<b>Fixes: </b><BR>");
            // Opens a list that the first category's "</UL><BR>" closes. With no open bugs, it is
            // closed only by the final line.
            SB.AppendLine("<UL>");

            // Sorting by Category then Summary groups each category's bugs together, so each
            // header is written once as the category changes.
            buglist = buglist.OrderBy(o => o.Category).ThenBy(o => o.Summary).ToList();

            // Starts as the default BugCategory value. A first bug in that default category still
            // gets a header, because OpenCatList does not hold it yet. That is the only job of the
            // inner IndexOf check.
            BugCategory CurrentCategory = new BugCategory();
            List<BugCategory> OpenCatList = new List<BugCategory>();
            List<uint> foundIDs = new List<uint>();
            foreach (Bug buginfo in buglist)
            {
                // Bugs are deduplicated by Id, so a bug reached through several changelists is
                // listed once. Closed bugs are dropped.
                if (foundIDs.IndexOf(buginfo.Id) < 0)
                {
                    foundIDs.Add(buginfo.Id);

                    if (buginfo.State != BugState.Closed)
                    {
                        if (buginfo.Category == CurrentCategory)
                        {
                            if (OpenCatList.IndexOf(CurrentCategory) < 0)
                            {
                                SB.AppendLine("</UL><BR>");
                                CurrentCategory = buginfo.Category;
                                SB.AppendLine("<b>" + buginfo.Category.ToString() + " CLASS </b><BR>");
                                SB.AppendLine("<UL>");
                                OpenCatList.Add(CurrentCategory);
                            }
                            // Each entry links to the bug using the url:bugstar: scheme followed
                            // by its Id.
                            SB.AppendLine("<LI><a href=url:bugstar:" + buginfo.Id.ToString() + ">" + buginfo.Id.ToString() + "</a> - " + buginfo.Summary);
                        }
                        else
                        {
                            SB.AppendLine("</UL><BR>");
                            CurrentCategory = buginfo.Category;
                            SB.AppendLine("<b>" + buginfo.Category.ToString() + " CLASS </b><BR>");
                            SB.AppendLine("<UL>");
                            OpenCatList.Add(CurrentCategory);
                            SB.AppendLine("<LI><a href=url:bugstar:" + buginfo.Id.ToString() + ">" + buginfo.Id.ToString() + "</a> - " + buginfo.Summary);
                        }
                    }
                }
            }
            // Ends with "</html></body>" after closing the last list.
            SB.AppendLine("</UL></html></body>");
            return SB;
        }

        private StringBuilder PrebuildReportTextGenerator(List<Bug> buglist, bool isBase, bool isTU, bool isDLC)
        {
            UpdateStatusBar("Generating Text");
            StringBuilder SB = new StringBuilder();
            // Unlike the email generator, the text template is followed by a line break before the
            // sections.
            SB.AppendLine(Global._toolSettings.TextTemplate);

            if (isBase)
            {
                SB.AppendLine("Base:");
                for (int x = 0; x < Global._toolSettings.SyncTab.Buttons.Count; x++)
                {
                    SyncButton syncbutton = Global._toolSettings.SyncTab.Buttons[x];
                    // Same parallel-index rule as the email report: skip empty names and -1
                    // values. This version has no "tools" filter for DLC.
                    if (!string.IsNullOrEmpty(syncbutton.Name) && Global._toolSettings.BaseSyncData.SyncDataNew.SyncDataList[x] != -1)
                    {
                        SB.AppendLine("\t" + syncbutton.Name + ": " + Global._toolSettings.BaseSyncData.SyncDataNew.SyncDataList[x].ToString());
                    }
                }
            }
            if (isTU)
            {
                SB.AppendLine("TU:");
                for (int x = 0; x < Global._toolSettings.TUSyncTab.Buttons.Count; x++)
                {
                    SyncButton syncbutton = Global._toolSettings.TUSyncTab.Buttons[x];
                    if (!string.IsNullOrEmpty(syncbutton.Name) && Global._toolSettings.TUSyncData.SyncDataNew.SyncDataList[x] != -1)
                    {
                        SB.AppendLine("\t" + syncbutton.Name + ": " + Global._toolSettings.TUSyncData.SyncDataNew.SyncDataList[x].ToString());
                    }
                }
            }
            if (isDLC)
            {
                SB.AppendLine("DLC:");
                for (int x = 0; x < Global._toolSettings.DLCSyncTab.Buttons.Count; x++)
                {
                    SyncButton syncbutton = Global._toolSettings.DLCSyncTab.Buttons[x];
                    if (!string.IsNullOrEmpty(syncbutton.Name) && Global._toolSettings.DLCSyncData.SyncDataNew.SyncDataList[x] != -1)
                    {
                        SB.AppendLine("\t" + syncbutton.Name + ": " + Global._toolSettings.DLCSyncData.SyncDataNew.SyncDataList[x].ToString());
                    }
                }
            }
            SB.AppendLine("");
            SB.AppendLine("Fixes:");

            buglist = buglist.OrderBy(o => o.Category).ThenBy(o => o.Summary).ToList();

            // Same default-category and header logic as the email generator, written as plain text
            // with a blank line before each header and a tab and bullet before each bug.
            BugCategory CurrentCategory = new BugCategory();
            List<BugCategory> OpenCatList = new List<BugCategory>();
            List<uint> foundIDs = new List<uint>();
            foreach (Bug buginfo in buglist)
            {
                if (foundIDs.IndexOf(buginfo.Id) < 0)
                {
                    foundIDs.Add(buginfo.Id);

                    if (buginfo.State != BugState.Closed)
                    {
                        if (buginfo.Category == CurrentCategory)
                        {
                            if (OpenCatList.IndexOf(CurrentCategory) < 0)
                            {
                                CurrentCategory = buginfo.Category;
                                SB.AppendLine("");
                                SB.AppendLine(buginfo.Category.ToString() + " CLASS");
                                OpenCatList.Add(CurrentCategory);
                            }
                            SB.AppendLine("\t• url:bugstar:" + buginfo.Id.ToString() + " - " + buginfo.Summary);
                        }
                        else
                        {
                            CurrentCategory = buginfo.Category;
                            SB.AppendLine("");
                            SB.AppendLine(buginfo.Category.ToString() + " CLASS");
                            OpenCatList.Add(CurrentCategory);
                            SB.AppendLine("\t• url:bugstar:" + buginfo.Id.ToString() + " - " + buginfo.Summary);
                        }
                    }
                }
            }
            return SB;
        }

        private void UpdateStatusBar(string text)
        {
            // When called off the UI thread, this method invokes itself synchronously on the
            // dispatcher, and that second call takes the direct branch. The main window must be a
            // BuildMainWindow.
            UpdateMainWindowStatusText UpdateStatusText = UpdateStatusBar;
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(() =>
                UpdateStatusText.Invoke(text));
            }
            else
            {
                // pass off to main window function
                ((BuildMainWindow)(Application.Current.MainWindow)).UpdateStatusBar(text);
            }
        }

        /// <summary>
        /// collates a collection of changelist descriptions from perforce by using a range from
        /// the current and previous build diary values
        /// </summary>
        /// <returns>list of bugs marked as fixed by those changelists, or null if none were found</returns>
        private List<Bug> GetBugInformationFromPerforceCLReferences(bool isBase, bool isTU, bool isDLC, List<string> additionalCLs)
        {
            // Returned as is, still empty, when a -1 range stops the scan. Returned as null at the
            // end when nothing was found.
            List<Bug> bugList = new List<Bug>();

            List<KeyValuePair<int,string>> clDescriptions = new List<KeyValuePair<int,string>>();

            if (isBase)
            {
                // Index x pairs SyncDataNew, SyncDataOld and SyncTab.Buttons. Both sync lists must
                // have at least as many entries as SyncDataNew.
                for (int x = 0; x < Global._toolSettings.BaseSyncData.SyncDataNew.SyncDataList.Count; x++)
                {
                    int currentval = Global._toolSettings.BaseSyncData.SyncDataNew.SyncDataList[x];
                    int oldval = Global._toolSettings.BaseSyncData.SyncDataOld.SyncDataList[x];
                    // The values are swapped so the range always runs from low to high. For
                    // example, old 120 and new 100 query 100 to 120.
                    if (currentval < oldval)
                    {
                        int temp = currentval;
                        currentval = oldval;
                        oldval = temp;
                    }

                    // Equal values mean nothing changed, so no query is made. Each location of the
                    // button is substituted and queried for changelists between the two numbers.
                    if (currentval != oldval && oldval != -1)
                    {
                        foreach (string location in Global._toolSettings.SyncTab.Buttons[x].Location)
                        {
                            string substitutedlocation = Global._utilities.SubstituteVariables(location);
                            UpdateStatusBar("Getting cls for location " + substitutedlocation);
                            clDescriptions.AddRange(Global._perforceHandler.GetChangelistsBetween(substitutedlocation, oldval, currentval));
                        }
                    }
                    // Checked after the swap, so a -1 on either side stops the scan when the
                    // values differ. For example, new -1 and old 120 become current 120 and old
                    // -1. The user sees a message, and the changelists gathered so far are
                    // discarded.
                    if (currentval != oldval && oldval == -1)
                    {
                        MessageBox.Show("Error detected. Member of base changelist range has previous set to -1");
                        return bugList;
                    }
                }
            }

            if (isTU)
            {
                // Same range logic as the base section, using the TU sync data and TU buttons.
                for (int x = 0; x < Global._toolSettings.TUSyncData.SyncDataNew.SyncDataList.Count; x++)
                {
                    int currentval = Global._toolSettings.TUSyncData.SyncDataNew.SyncDataList[x];
                    int oldval = Global._toolSettings.TUSyncData.SyncDataOld.SyncDataList[x];
                    if (currentval < oldval)
                    {
                        int temp = currentval;
                        currentval = oldval;
                        oldval = temp;
                    }

                    if (currentval != oldval && oldval != -1)
                    {
                        foreach (string location in Global._toolSettings.TUSyncTab.Buttons[x].Location)
                        {
                            string substitutedlocation = Global._utilities.SubstituteVariables(location);
                            UpdateStatusBar("Getting cls for location " + substitutedlocation);
                            clDescriptions.AddRange(Global._perforceHandler.GetChangelistsBetween(substitutedlocation, oldval, currentval));
                        }
                    }
                    if (currentval != oldval && oldval == -1)
                    {
                        MessageBox.Show("Error detected. Member of TU changelist range has previous set to -1");
                        return bugList;
                    }
                }
            }

            if (isDLC)
            {
                // Same range logic again, using the DLC sync data and DLC buttons.
                for (int x = 0; x < Global._toolSettings.DLCSyncData.SyncDataNew.SyncDataList.Count; x++)
                {
                    int currentval = Global._toolSettings.DLCSyncData.SyncDataNew.SyncDataList[x];
                    int oldval = Global._toolSettings.DLCSyncData.SyncDataOld.SyncDataList[x];
                    if (currentval < oldval)
                    {
                        int temp = currentval;
                        currentval = oldval;
                        oldval = temp;
                    }

                    if (currentval != oldval && oldval != -1)
                    {
                        foreach (string location in Global._toolSettings.DLCSyncTab.Buttons[x].Location)
                        {
                            string substitutedlocation = Global._utilities.SubstituteVariables(location);
                            UpdateStatusBar("Getting cls for location " + substitutedlocation);
                            clDescriptions.AddRange(Global._perforceHandler.GetChangelistsBetween(substitutedlocation, oldval, currentval));
                        }
                    }
                    if (currentval != oldval && oldval == -1)
                    {
                        MessageBox.Show("Error detected. Member of DLC changelist range has previous set to -1");
                        return bugList;
                    }
                }
            }

            // Extra changelists are trimmed and parsed one by one. Blank entries are skipped.
            // Entries that do not parse are logged and skipped, so one bad entry does not lose the
            // rest.
            if (additionalCLs.Count > 0)
            {
                List<int> parsedadditonalcls = new List<int>();
                foreach (string cl in additionalCLs)
                {
                    if (!string.IsNullOrWhiteSpace(cl))
                    {
                        try
                        {
                            parsedadditonalcls.Add(int.Parse(cl.Trim()));
                        }
                        catch (Exception)
                        {
                            Global._log.ErrorCtx("ButtonOperators", "Exception parsing " + cl + " to int");
                        }
                    }
                }
                foreach (int cl in parsedadditonalcls)
                {
                    string description = Global._perforceHandler.GetChangelistDescription(cl);
                    // An extra changelist is added without checking whether the ranges already
                    // produced it. Duplicate bugs are removed below.
                    clDescriptions.Add(new KeyValuePair<int, string>(cl, description));
                }
            }

            UpdateStatusBar("Getting bug details");
            List<uint> foundIDs = new List<uint>();
            foreach (KeyValuePair<int,string> kvp in clDescriptions)
            {
                Global._log.MessageCtx("Button Operators", string.Format("Parsing description for bugstar id of cl {0}", kvp.Key));
                string BSID = "";
                // Matches "b*", "bugstar" or "bug:" in any case, then any run of non-digits, and
                // captures the digits after them. For example, "Fixed B* #4521" captures "4521". A
                // second number needs its own prefix to be found.
                Regex rx = new Regex(@"(b\*|bugstar|bug:)\D*(\d+)", RegexOptions.IgnoreCase);
                // The description is searched line by line, so a prefix and its number must be on
                // the same line.
                string[] items = kvp.Value.Split('\n');
                foreach (string item in items)
                {
                    foreach (Match match in rx.Matches(item))
                    {
                        if (match.Success)
                        {
                            BSID = match.Groups[2].Value;
                            int bugNum;
                            // A digit run too long for an int is no bug id and is skipped.
                            if (!string.IsNullOrEmpty(BSID) && int.TryParse(BSID, out bugNum))
                            {
                                // A bug is only reported when it is recorded as fixed by this same
                                // changelist; a reference without that link returns null and is
                                // dropped.
                                Bug newBug = Global._bugstarHandler.BugIsMarkedAsFixedWithCl(bugNum, kvp.Key);
                                if (newBug != null)
                                {
                                    // A bug is kept only once, by Id, even when several
                                    // changelists or lines mention it. The status bar shows the
                                    // running count.
                                    if (foundIDs.IndexOf(newBug.Id) < 0)
                                    {
                                        foundIDs.Add(newBug.Id);
                                        bugList.Add(newBug);
                                        UpdateStatusBar("Getting bug details: " + bugList.Count.ToString());
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // An empty result becomes null, which GeneratePrebuildReport reports as "Zero results
            // returned.".
            if (bugList.Count == 0)
            { return null; }
            return bugList;
        }

        /// <summary>
        /// Outcome lines shown after a build. The list is replaced at the start of each
        /// CompileListOfShadersAndExes call and then filled with prefixed errors or "Build
        /// Complete".
        /// </summary>
        List<string> listOfErrors = new List<string>();
    }
}
