/*
 * Shows the progress of a Perforce sync, asks the user about writable files, and applies the
 * sync's changelist results to the settings once the sync queue is empty. The constructor adds one
 * SyncItem to Global._perforceHandler.syncQueue, registers itself as the handler's syncWindow, and
 * starts GetLatestRevisionAsync on a thread pool thread. Its public methods marshal to the
 * window's dispatcher, so that sync thread can call them. When CloseDownWindow finds the queue
 * empty, the results in resultQueue are merged per target, shown on the main window, written into
 * each target's current changelist list and saved, and then the window closes.
 */
#region Using_Statements
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Threading.Tasks;
using RSG.Editor.Controls;
#endregion

namespace BuildTeamTool
{
    /// <summary>
    /// Interaction logic for PerforceSyncWindow.xaml
    /// </summary>
    public partial class PerforceSyncWindow : RsBasicMainWindow
    {
        private System.Windows.Threading.Dispatcher SyncDispatcher;
        /// <summary>
        /// Told to drop its reference to this window when the window closes.
        /// </summary>
        ButtonOperators buttonRef;
        
        public PerforceSyncWindow(SyncItem SyncItem, ButtonOperators BOps)
        {
            this.InitializeComponent();
            base.ShowStatusBar = true;
            base.ShowStatusText = true;

            base.ShowMainMenu = false;
            base.ShowToolBarTray = false;

            this.SyncDispatcher = Application.Current.Dispatcher;

            // The item is queued and the window registered before the sync task starts, so the
            // task finds both.
            Global._perforceHandler.syncQueue.Add(SyncItem);
            Global._perforceHandler.syncWindow = this;
            Task.Run ( () => Global._perforceHandler.GetLatestRevisionAsync(null) );
            this.buttonRef = BOps;
        }

        public void CloseDownWindow(object source)
        {
            // With items still queued the call does nothing, so the window stays open until the
            // queue is empty.
            if (Global._perforceHandler.syncQueue.Count == 0)
            {
                if (!this.Dispatcher.CheckAccess())
                {
                    CloseWindow d = new CloseWindow( CloseDownWindow );
                    this.Dispatcher.Invoke(d, new object[] { source });
                }
                else
                {
                    // Results are applied before the settings are saved and the window closes.
                    // UpdateMainWindowWithResults also saves, so the settings XML is written
                    // twice.
                    this.UpdateMainWindowWithResults();
                    this.buttonRef.ClearSyncWindowRef();
                    XmlParser.SaveXml(Global._toolSettings);
                    this.Close();
                }
            }
        }

        public bool PromptForOverwrite(List<string> filesToNotify)
        {
            string curMessage = "The following files are writable and need clobbering. Do you want to clobber these files?\n";

            int i = 0;
            foreach (string curFile in filesToNotify)
            {
                curMessage += curFile + "\n";
                i++;
                // Only the first five file names are listed. For 8 files the message shows five
                // and "... Plus 3 more"; for exactly five no such line is added.
                if (i >= 5 && i < filesToNotify.Count)
                {
                    curMessage += "... Plus " + (filesToNotify.Count - i).ToString() + " more\n";
                    break;
                }
            }

            // Invoke blocks the calling thread until the user answers, so the sync waits for the
            // choice. The result is true for Yes.
            bool dialogResultValue = false;
            this.Dispatcher.Invoke(() =>
            {
                dialogResultValue = DispatcherPromptHelper(curMessage);
                return dialogResultValue;
            });

            return dialogResultValue;
        }

        public void UpdateStatusBar(string text)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                UpdateStatusDelegate d = new UpdateStatusDelegate( UpdateStatusBar );
                this.Dispatcher.Invoke(d, new object[] { text });
            }
            else
            {
                this.StatusText = text;
            }
        }

        public void ErrorsDuringSync(List<string> errors)
        {
            // BeginInvoke queues the message box and returns at once, so the caller is not held by
            // it. Each error is shown on its own line.
            RSG.Editor.DispatcherHelper.BeginInvokeOnUI(() =>
            {
                RsMessageBox.Show(string.Join("\n", errors.ToArray()), "ERROR DURING PERFORCE SYNC", MessageBoxButton.OK);
            }, DispatcherPriority.Normal);
        }

        public void UpdateDescription(string text, bool append = false)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                UpdateDescriptionDelegate d = new UpdateDescriptionDelegate( UpdateDescription );
                this.Dispatcher.Invoke(d, new object[] { text, append });
            }
            else
            {
                // With append false the Branch text is replaced; with true the text is added to
                // its end with no separator.
                if (!append) { this.Branch.Text = text; }
                else { this.Branch.Text += text; }
                
            }

        }

        private void UpdateMainWindowWithResults()
        {
            // The queue is taken and replaced with an empty list, so each call handles only the
            // results gathered since the last call.
            List<SyncResult> results = Global._perforceHandler.resultQueue;
            Global._perforceHandler.resultQueue = new List<SyncResult>();

            List<KeyValuePair<SyncTarget, SyncResult>> resultsToSend = new List<KeyValuePair<SyncTarget, SyncResult>>();
            foreach (SyncResult curSync in results)
            {
                bool isNew = true;

                // resultsToSend holds one merged SyncResult per target, in the order each target
                // first appears.
                foreach (KeyValuePair<SyncTarget, SyncResult> i in resultsToSend)
                {
                    if (i.Key == curSync.Target)
                    {
                        isNew = false;
                        break;
                    }
                }

                if (isNew)
                {
                    // The merged result is created fresh, so its Results must already have an
                    // entry at every index written below.
                    KeyValuePair<SyncTarget, SyncResult> newEntry = new KeyValuePair<SyncTarget, SyncResult>(
                        curSync.Target, 
                        new SyncResult { Target = curSync.Target });
                    resultsToSend.Add(newEntry);
                }

                int newIndex = -1;
                for (int i = 0; i < resultsToSend.Count; i++)
                {
                    KeyValuePair<SyncTarget, SyncResult> currentResultsToSend = resultsToSend[i];
                    if (currentResultsToSend.Key == curSync.Target)
                    {
                        newIndex = i;
                        break;
                    }
                }

                // Later results override earlier ones index by index, and -1 means no value. Base
                // [100, -1] followed by Base [-1, 205] merges to [100, 205], and a later -1 never
                // clears an earlier number.
                for (int i = 0; i < curSync.Results.Count; i++)
                {
                    int curValue = curSync.Results[i];
                    if (curValue != -1)
                    {
                        resultsToSend[newIndex].Value.Results[i] = curValue;
                    }
                }
            }

            BuildMainWindow mainRef = (BuildMainWindow)Application.Current.MainWindow;
            mainRef.UpdateSyncLabels(resultsToSend);

            // Index i runs from 0 to 9, so every merged Results list and every SyncDataNew list
            // must hold at least ten entries. Only SyncDataNew is written; SyncDataOld keeps its
            // values.
            for (int i = 0; i < 10; i++)
            {
                foreach (KeyValuePair<SyncTarget, SyncResult> k in resultsToSend)
                {
                    if (k.Value.Results[i] != -1)
                    {
                        if (k.Value.Target == SyncTarget.Base)
                        {
                            Global._toolSettings.BaseSyncData.SyncDataNew.SyncDataList[i] = k.Value.Results[i];
                        }
                        else if (k.Value.Target == SyncTarget.TU)
                        {
                            Global._toolSettings.TUSyncData.SyncDataNew.SyncDataList[i] = k.Value.Results[i];
                        }
                        else if (k.Value.Target == SyncTarget.DLC)
                        {
                            Global._toolSettings.DLCSyncData.SyncDataNew.SyncDataList[i] = k.Value.Results[i];
                        }
                    }
                }
            }
            
            XmlParser.SaveXml(Global._toolSettings);
        }

        private bool DispatcherPromptHelper(string curMessage)
        {
            // Returns true only when Yes is chosen.
            return MessageBox.Show(curMessage, "Clobber writable files.", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
        }

        // http://stackoverflow.com/questions/677236/wpf-custom-window-without-borders-but-with-sizing-grip
        /// <summary>
        /// Capture mouse drag via mouse down and mouse up events of form.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            this.DragMove();
        }

        private void CancelSync(object sender, RoutedEventArgs e)
        {
            // Forwards the cancel request to the shared handler.
            Global._perforceHandler.CancelSync();
        }

        private void ShutdownSync(object sender, RoutedEventArgs e)
        {
            Global._perforceHandler.ShutdownSync();
        }

    }
}
