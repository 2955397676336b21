/*
 * Drives the main window of a build tool. It gathers the XAML's fixed sets of buttons and labels
 * into lists indexed by slot, fills them from the settings object in Global._toolSettings, and
 * routes clicks to helper objects. Settings entries and controls are paired by position: entry i
 * of a tab's settings drives button i, name label i and value label i, and each click handler
 * turns the clicked control back into that index. Sync, checkout, compile, report and tool-launch
 * actions pass substituted paths and names to m_ButtonOperators, Global._perforceHandler or
 * FileOperators, several of them through Task.Run so the UI thread stays free. Public methods let
 * other code push changelist numbers, status text and the re-enabling of the build buttons back
 * into the window, and Refresh reloads the settings and replays the whole initialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;

using RSG.Editor.Controls;
using RSG.Editor;

using System.IO;

namespace BuildTeamTool
{

    /// <summary>
    /// Interaction logic for Mainwindow.
    /// </summary>
    public partial class BuildMainWindow : RsBasicMainWindow
    {
        #region Constructor
        /// <summary>
        /// The two button-tab lists hold 40 buttons each, in XAML order. A button's list index is
        /// the index of its ButtonData in the matching settings tab.
        /// </summary>
        public List<System.Windows.Controls.Button> firstTabButtons;
        public List<System.Windows.Controls.Button> secondTabButtons;
        public List<System.Windows.Controls.Button> syncTabButtons;
        public List<System.Windows.Controls.Button> syncTUTabButtons;
        public List<System.Windows.Controls.Button> syncDLCTabButtons;

        /// <summary>
        /// Value labels for the three sync tabs, ten per tab. Label i shows the changelist stored
        /// for sync slot i, and UpdateSyncLabels and InitializeSyncValuesFromXml write them by that
        /// index.
        /// </summary>
        public List<System.Windows.Controls.Label> syncTabLabels;
        public List<System.Windows.Controls.Label> syncTUTabLabels;
        public List<System.Windows.Controls.Label> syncDLCTabLabels;

        /// <summary>
        /// Name labels mirror the sync button captions. ManuallyEditValues and GenerateCutoffText
        /// read their Content back as slot names, so a slot whose name was never set reads as null.
        /// </summary>
        public List<System.Windows.Controls.Label> syncNameLabels;
        public List<System.Windows.Controls.Label> syncTUNameLabels;
        public List<System.Windows.Controls.Label> syncDLCNameLabels;

        /// <summary>
        /// One shared operator object serves all sync and compile actions, so any state it holds,
        /// such as the stop-compile flag, is shared between them.
        /// </summary>
        ButtonOperators m_ButtonOperators = new ButtonOperators();

        /// <summary>
        /// Initializes a new instance of the Mainwindow class.
        /// </summary>
        public BuildMainWindow()
        {
            // InitializeComponent must run first, because it creates the named XAML controls that
            // InitializeBuildWindow puts into the lists; before it, those fields are null.
            this.InitializeComponent();
            InitializeBuildWindow();
        }

        /// <summary>
        /// Runs both at construction and on every refresh. Each run builds fresh lists over the
        /// same XAML controls and then reapplies the current Global._toolSettings.
        /// </summary>
        public void InitializeBuildWindow()
        {
            // The order of the Add calls sets the slot index, so reordering these lines silently
            // pairs buttons with different settings entries.
            firstTabButtons = new List<Button>();
            firstTabButtons.Add(this.FirstTab_Button1);
            firstTabButtons.Add(this.FirstTab_Button2);
            firstTabButtons.Add(this.FirstTab_Button3);
            firstTabButtons.Add(this.FirstTab_Button4);
            firstTabButtons.Add(this.FirstTab_Button5);
            firstTabButtons.Add(this.FirstTab_Button6);
            firstTabButtons.Add(this.FirstTab_Button7);
            firstTabButtons.Add(this.FirstTab_Button8);
            firstTabButtons.Add(this.FirstTab_Button9);
            firstTabButtons.Add(this.FirstTab_Button10);
            firstTabButtons.Add(this.FirstTab_Button11);
            firstTabButtons.Add(this.FirstTab_Button12);
            firstTabButtons.Add(this.FirstTab_Button13);
            firstTabButtons.Add(this.FirstTab_Button14);
            firstTabButtons.Add(this.FirstTab_Button15);
            firstTabButtons.Add(this.FirstTab_Button16);
            firstTabButtons.Add(this.FirstTab_Button17);
            firstTabButtons.Add(this.FirstTab_Button18);
            firstTabButtons.Add(this.FirstTab_Button19);
            firstTabButtons.Add(this.FirstTab_Button20);
            firstTabButtons.Add(this.FirstTab_Button21);
            firstTabButtons.Add(this.FirstTab_Button22);
            firstTabButtons.Add(this.FirstTab_Button23);
            firstTabButtons.Add(this.FirstTab_Button24);
            firstTabButtons.Add(this.FirstTab_Button25);
            firstTabButtons.Add(this.FirstTab_Button26);
            firstTabButtons.Add(this.FirstTab_Button27);
            firstTabButtons.Add(this.FirstTab_Button28);
            firstTabButtons.Add(this.FirstTab_Button29);
            firstTabButtons.Add(this.FirstTab_Button30);
            firstTabButtons.Add(this.FirstTab_Button31);
            firstTabButtons.Add(this.FirstTab_Button32);
            firstTabButtons.Add(this.FirstTab_Button33);
            firstTabButtons.Add(this.FirstTab_Button34);
            firstTabButtons.Add(this.FirstTab_Button35);
            firstTabButtons.Add(this.FirstTab_Button36);
            firstTabButtons.Add(this.FirstTab_Button37);
            firstTabButtons.Add(this.FirstTab_Button38);
            firstTabButtons.Add(this.FirstTab_Button39);
            firstTabButtons.Add(this.FirstTab_Button40);

            secondTabButtons = new List<Button>();
            secondTabButtons.Add(this.SecondTab_Button1);
            secondTabButtons.Add(this.SecondTab_Button2);
            secondTabButtons.Add(this.SecondTab_Button3);
            secondTabButtons.Add(this.SecondTab_Button4);
            secondTabButtons.Add(this.SecondTab_Button5);
            secondTabButtons.Add(this.SecondTab_Button6);
            secondTabButtons.Add(this.SecondTab_Button7);
            secondTabButtons.Add(this.SecondTab_Button8);
            secondTabButtons.Add(this.SecondTab_Button9);
            secondTabButtons.Add(this.SecondTab_Button10);
            secondTabButtons.Add(this.SecondTab_Button11);
            secondTabButtons.Add(this.SecondTab_Button12);
            secondTabButtons.Add(this.SecondTab_Button13);
            secondTabButtons.Add(this.SecondTab_Button14);
            secondTabButtons.Add(this.SecondTab_Button15);
            secondTabButtons.Add(this.SecondTab_Button16);
            secondTabButtons.Add(this.SecondTab_Button17);
            secondTabButtons.Add(this.SecondTab_Button18);
            secondTabButtons.Add(this.SecondTab_Button19);
            secondTabButtons.Add(this.SecondTab_Button20);
            secondTabButtons.Add(this.SecondTab_Button21);
            secondTabButtons.Add(this.SecondTab_Button22);
            secondTabButtons.Add(this.SecondTab_Button23);
            secondTabButtons.Add(this.SecondTab_Button24);
            secondTabButtons.Add(this.SecondTab_Button25);
            secondTabButtons.Add(this.SecondTab_Button26);
            secondTabButtons.Add(this.SecondTab_Button27);
            secondTabButtons.Add(this.SecondTab_Button28);
            secondTabButtons.Add(this.SecondTab_Button29);
            secondTabButtons.Add(this.SecondTab_Button30);
            secondTabButtons.Add(this.SecondTab_Button31);
            secondTabButtons.Add(this.SecondTab_Button32);
            secondTabButtons.Add(this.SecondTab_Button33);
            secondTabButtons.Add(this.SecondTab_Button34);
            secondTabButtons.Add(this.SecondTab_Button35);
            secondTabButtons.Add(this.SecondTab_Button36);
            secondTabButtons.Add(this.SecondTab_Button37);
            secondTabButtons.Add(this.SecondTab_Button38);
            secondTabButtons.Add(this.SecondTab_Button39);
            secondTabButtons.Add(this.SecondTab_Button40);


            // The three sync-tab lists, and the label lists below, must stay in step: element i of
            // each belongs to the same slot, and the hide logic in InitializeButtonsFromXml relies
            // on that.
            syncTabButtons = new List<Button>();
            syncTabButtons.Add(this.Sync_1);
            syncTabButtons.Add(this.Sync_2);
            syncTabButtons.Add(this.Sync_3);
            syncTabButtons.Add(this.Sync_4);
            syncTabButtons.Add(this.Sync_5);
            syncTabButtons.Add(this.Sync_6);
            syncTabButtons.Add(this.Sync_7);
            syncTabButtons.Add(this.Sync_8);
            syncTabButtons.Add(this.Sync_9);
            syncTabButtons.Add(this.Sync_10);

            syncTUTabButtons = new List<Button>();
            syncTUTabButtons.Add(this.TUSync_1);
            syncTUTabButtons.Add(this.TUSync_2);
            syncTUTabButtons.Add(this.TUSync_3);
            syncTUTabButtons.Add(this.TUSync_4);
            syncTUTabButtons.Add(this.TUSync_5);
            syncTUTabButtons.Add(this.TUSync_6);
            syncTUTabButtons.Add(this.TUSync_7);
            syncTUTabButtons.Add(this.TUSync_8);
            syncTUTabButtons.Add(this.TUSync_9);
            syncTUTabButtons.Add(this.TUSync_10);

            syncDLCTabButtons = new List<Button>();
            syncDLCTabButtons.Add(this.DLCSync_1);
            syncDLCTabButtons.Add(this.DLCSync_2);
            syncDLCTabButtons.Add(this.DLCSync_3);
            syncDLCTabButtons.Add(this.DLCSync_4);
            syncDLCTabButtons.Add(this.DLCSync_5);
            syncDLCTabButtons.Add(this.DLCSync_6);
            syncDLCTabButtons.Add(this.DLCSync_7);
            syncDLCTabButtons.Add(this.DLCSync_8);
            syncDLCTabButtons.Add(this.DLCSync_9);
            syncDLCTabButtons.Add(this.DLCSync_10);

            // Holds the same ten slots as syncTabButtons. The label shows the slot name next to
            // the button.
            syncNameLabels = new List<Label>();
            syncNameLabels.Add(this.SyncLabel1);
            syncNameLabels.Add(this.SyncLabel2);
            syncNameLabels.Add(this.SyncLabel3);
            syncNameLabels.Add(this.SyncLabel4);
            syncNameLabels.Add(this.SyncLabel5);
            syncNameLabels.Add(this.SyncLabel6);
            syncNameLabels.Add(this.SyncLabel7);
            syncNameLabels.Add(this.SyncLabel8);
            syncNameLabels.Add(this.SyncLabel9);
            syncNameLabels.Add(this.SyncLabel10);

            syncTUNameLabels = new List<Label>();
            syncTUNameLabels.Add(this.TUSyncLabel1);
            syncTUNameLabels.Add(this.TUSyncLabel2);
            syncTUNameLabels.Add(this.TUSyncLabel3);
            syncTUNameLabels.Add(this.TUSyncLabel4);
            syncTUNameLabels.Add(this.TUSyncLabel5);
            syncTUNameLabels.Add(this.TUSyncLabel6);
            syncTUNameLabels.Add(this.TUSyncLabel7);
            syncTUNameLabels.Add(this.TUSyncLabel8);
            syncTUNameLabels.Add(this.TUSyncLabel9);
            syncTUNameLabels.Add(this.TUSyncLabel10);

            syncDLCNameLabels = new List<Label>();
            syncDLCNameLabels.Add(this.DLCSyncLabel1);
            syncDLCNameLabels.Add(this.DLCSyncLabel2);
            syncDLCNameLabels.Add(this.DLCSyncLabel3);
            syncDLCNameLabels.Add(this.DLCSyncLabel4);
            syncDLCNameLabels.Add(this.DLCSyncLabel5);
            syncDLCNameLabels.Add(this.DLCSyncLabel6);
            syncDLCNameLabels.Add(this.DLCSyncLabel7);
            syncDLCNameLabels.Add(this.DLCSyncLabel8);
            syncDLCNameLabels.Add(this.DLCSyncLabel9);
            syncDLCNameLabels.Add(this.DLCSyncLabel10);


            // Ten value labels per sync tab. The settings' SyncDataList entries are written into
            // them by index.
            syncTabLabels = new List<Label>();
            syncTabLabels.Add(this.SyncValue1);
            syncTabLabels.Add(this.SyncValue2);
            syncTabLabels.Add(this.SyncValue3);
            syncTabLabels.Add(this.SyncValue4);
            syncTabLabels.Add(this.SyncValue5);
            syncTabLabels.Add(this.SyncValue6);
            syncTabLabels.Add(this.SyncValue7);
            syncTabLabels.Add(this.SyncValue8);
            syncTabLabels.Add(this.SyncValue9);
            syncTabLabels.Add(this.SyncValue10);

            syncTUTabLabels = new List<Label>();
            syncTUTabLabels.Add(this.TUSyncValue1);
            syncTUTabLabels.Add(this.TUSyncValue2);
            syncTUTabLabels.Add(this.TUSyncValue3);
            syncTUTabLabels.Add(this.TUSyncValue4);
            syncTUTabLabels.Add(this.TUSyncValue5);
            syncTUTabLabels.Add(this.TUSyncValue6);
            syncTUTabLabels.Add(this.TUSyncValue7);
            syncTUTabLabels.Add(this.TUSyncValue8);
            syncTUTabLabels.Add(this.TUSyncValue9);
            syncTUTabLabels.Add(this.TUSyncValue10);

            syncDLCTabLabels = new List<Label>();
            syncDLCTabLabels.Add(this.DLCSyncValue1);
            syncDLCTabLabels.Add(this.DLCSyncValue2);
            syncDLCTabLabels.Add(this.DLCSyncValue3);
            syncDLCTabLabels.Add(this.DLCSyncValue4);
            syncDLCTabLabels.Add(this.DLCSyncValue5);
            syncDLCTabLabels.Add(this.DLCSyncValue6);
            syncDLCTabLabels.Add(this.DLCSyncValue7);
            syncDLCTabLabels.Add(this.DLCSyncValue8);
            syncDLCTabLabels.Add(this.DLCSyncValue9);
            syncDLCTabLabels.Add(this.DLCSyncValue10);

            // InitializeButtonsFromXml clears every sync label's Content, so
            // InitializeSyncValuesFromXml must come after it; in the other order a refresh would
            // blank the stored changelist values.
            InitializeButtonsFromXml();
            InitializeCheckOutFromXml();
            InitializeCompileFromXml();
            InitializeSyncValuesFromXml();
            InitializeTabsFromXml();
            // For a branch value of "dev", the title reads "BRANCH DEV".
            this.Title = "BRANCH " + Global._utilities.BRANCH.ToUpper();
            this.ShowMainMenu = false;
            this.ShowToolBarTray = false;
        }

        private void InitializeButtonsFromXml()
        {
            // Buttons are matched to settings entries by position. The settings may hold at most
            // 40 entries per button tab, the number of buttons declared in the XAML, or the
            // indexer throws. Buttons beyond the configured count keep their default visibility.
            // A refresh first puts every button and sync label back as the XAML declares it, so
            // entries filled in or removed since the last load show as on a fresh start.
            foreach (IEnumerable<ContentControl> controls in new IEnumerable<ContentControl>[] { firstTabButtons, secondTabButtons, syncTabButtons, syncTUTabButtons, syncDLCTabButtons, syncNameLabels, syncTUNameLabels, syncDLCNameLabels, syncTabLabels, syncTUTabLabels, syncDLCTabLabels })
            {
                foreach (ContentControl control in controls)
                {
                    control.Content = null;
                    control.Visibility = Visibility.Visible;
                }
            }

            // An entry needs both a name and a command to show; a blank in either hides the button
            // at that position.
            for (int i = 0; i < Global._toolSettings.FirstTab.Buttons.Count; ++i)
            {
                ButtonData loadData = Global._toolSettings.FirstTab.Buttons[i];

                if (!String.IsNullOrWhiteSpace(loadData.Name) && !String.IsNullOrWhiteSpace(loadData.Command))
                {
                    firstTabButtons[i].Content = loadData.Name;
                }
                else
                {
                    // Hidden, not Collapsed, keeps the button's layout space, so the buttons after
                    // it stay in their grid positions.
                    firstTabButtons[i].Visibility = Visibility.Hidden;
                }
            }

            for (int i = 0; i < Global._toolSettings.SecondTab.Buttons.Count; ++i)
            {
                ButtonData loadData = Global._toolSettings.SecondTab.Buttons[i];
                if (!String.IsNullOrWhiteSpace(loadData.Name) && !String.IsNullOrWhiteSpace(loadData.Command))
                {
                    secondTabButtons[i].Content = loadData.Name;
                }
                else
                {
                    secondTabButtons[i].Visibility = Visibility.Hidden;
                }
            }

            // A sync slot shows only with a name and at least one location. Otherwise its button,
            // name label and value label are all hidden together, so no orphan value shows.
            for (int i = 0; i < Global._toolSettings.SyncTab.Buttons.Count; ++i)
            {
                SyncButton loadData = Global._toolSettings.SyncTab.Buttons[i];
                if (!String.IsNullOrWhiteSpace(loadData.Name) && loadData.Location.Count > 0)
                {
                    syncTabButtons[i].Content = loadData.Name;
                    syncNameLabels[i].Content = loadData.Name;
                }
                else
                {
                    syncTabButtons[i].Visibility = Visibility.Hidden;
                    syncNameLabels[i].Visibility = Visibility.Hidden;
                    syncTabLabels[i].Visibility = Visibility.Hidden;
                }
            }

            for (int i = 0; i < Global._toolSettings.TUSyncTab.Buttons.Count; ++i)
            {
                SyncButton loadData = Global._toolSettings.TUSyncTab.Buttons[i];
                if (!String.IsNullOrWhiteSpace(loadData.Name) && loadData.Location.Count > 0)
                {
                    syncTUTabButtons[i].Content = loadData.Name;
                    syncTUNameLabels[i].Content = loadData.Name;
                }
                else
                {
                    syncTUTabButtons[i].Visibility = Visibility.Hidden;
                    syncTUNameLabels[i].Visibility = Visibility.Hidden;
                    syncTUTabLabels[i].Visibility = Visibility.Hidden;
                }
            }

            for (int i = 0; i < Global._toolSettings.DLCSyncTab.Buttons.Count; ++i)
            {
                SyncButton loadData = Global._toolSettings.DLCSyncTab.Buttons[i];
                if (!String.IsNullOrWhiteSpace(loadData.Name) && loadData.Location.Count > 0)
                {
                    syncDLCTabButtons[i].Content = loadData.Name;
                    syncDLCNameLabels[i].Content = loadData.Name;
                }
                else
                {
                    syncDLCTabButtons[i].Visibility = Visibility.Hidden;
                    syncDLCNameLabels[i].Visibility = Visibility.Hidden;
                    syncDLCTabLabels[i].Visibility = Visibility.Hidden;
                }
            }

        }

        /// <summary>
        /// Fills the two checkout tabs from the settings. Each tab has three columns, each with a
        /// header label and a list box of item names. Only the names go into the list boxes;
        /// MapCheckoutColumnToSelectedData later maps a selected name back to its sources.
        /// </summary>
        private void InitializeCheckOutFromXml()
        {
            CheckoutTab loadCheckoutTab = Global._toolSettings.CheckoutTab;
            Checkout1Label.Content = loadCheckoutTab.FirstColumn.Name;
            Checkout2Label.Content = loadCheckoutTab.SecondColumn.Name;
            Checkout3Label.Content = loadCheckoutTab.ThirdColumn.Name;

            // The boxes are cleared before filling so that a refresh does not append a second copy
            // of every item.
            Checkout_1.Items.Clear();
            Checkout_2.Items.Clear();
            Checkout_3.Items.Clear();
            foreach (ColumnItem firstColumItem in loadCheckoutTab.FirstColumn.Items)
            {
                Checkout_1.Items.Add(firstColumItem.Name);
            }
            foreach (ColumnItem secondColumItem in loadCheckoutTab.SecondColumn.Items)
            {
                Checkout_2.Items.Add(secondColumItem.Name);
            }
            foreach (ColumnItem thirdColumItem in loadCheckoutTab.ThirdColumn.Items)
            {
                Checkout_3.Items.Add(thirdColumItem.Name);
            }

            CheckoutTab loadTUCheckoutTab = Global._toolSettings.TUCheckoutTab;
            TUCheckout1Label.Content = loadTUCheckoutTab.FirstColumn.Name;
            TUCheckout2Label.Content = loadTUCheckoutTab.SecondColumn.Name;
            TUCheckout3Label.Content = loadTUCheckoutTab.ThirdColumn.Name;

            TUCheckout_1.Items.Clear();
            TUCheckout_2.Items.Clear();
            TUCheckout_3.Items.Clear();
            foreach (ColumnItem firstColumItem in loadTUCheckoutTab.FirstColumn.Items)
            {
                TUCheckout_1.Items.Add(firstColumItem.Name);
            }
            foreach (ColumnItem secondColumItem in loadTUCheckoutTab.SecondColumn.Items)
            {
                TUCheckout_2.Items.Add(secondColumItem.Name);
            }
            foreach (ColumnItem thirdColumItem in loadTUCheckoutTab.ThirdColumn.Items)
            {
                TUCheckout_3.Items.Add(thirdColumItem.Name);
            }
        }

        /// <summary>
        /// Fills the compiler tab's three column headers and list boxes with CompilerItem names.
        /// The build handlers later read the selected names back and hand them to GetBuildItems.
        /// </summary>
        private void InitializeCompileFromXml()
        {
            CompilerTab loadCompileTab = Global._toolSettings.CompilerTab;
            Compile_FirstColumn_label.Content = loadCompileTab.FirstColumn.Name;
            Compile_SecondColumn_label.Content = loadCompileTab.SecondColumn.Name;
            Compile_ThirdColumn_label.Content = loadCompileTab.ThirdColumn.Name;

            Compile_FirstColumn.Items.Clear();
            Compile_SecondColumn.Items.Clear();
            Compile_ThirdColumn.Items.Clear();
            foreach (CompilerItem firstColumItem in loadCompileTab.FirstColumn.Items)
            {
                Compile_FirstColumn.Items.Add(firstColumItem.Name);
            }
            foreach (CompilerItem secondColumItem in loadCompileTab.SecondColumn.Items)
            {
                Compile_SecondColumn.Items.Add(secondColumItem.Name);
            }
            foreach (CompilerItem thirdColumItem in loadCompileTab.ThirdColumn.Items)
            {
                Compile_ThirdColumn.Items.Add(thirdColumItem.Name);
            }
        }

        /// <summary>
        /// Copies the stored "new" changelist of each slot into its value label. A -1 entry is
        /// shown as "-1" here, while GenerateCutoffText skips such entries. Each list must hold no
        /// more than ten entries, the number of value labels.
        /// </summary>
        private void InitializeSyncValuesFromXml()
        {
            for (int i = 0; i < Global._toolSettings.BaseSyncData.SyncDataNew.SyncDataList.Count; i++)
            {
                // The label content is the value itself, which WPF displays through its ToString.
                this.syncTabLabels[i].Content = Global._toolSettings.BaseSyncData.SyncDataNew.SyncDataList[i];
            }

            for (int i = 0; i < Global._toolSettings.TUSyncData.SyncDataNew.SyncDataList.Count; i++)
            {
                this.syncTUTabLabels[i].Content = Global._toolSettings.TUSyncData.SyncDataNew.SyncDataList[i];
            }

            for (int i = 0; i < Global._toolSettings.DLCSyncData.SyncDataNew.SyncDataList.Count; i++)
            {
                this.syncDLCTabLabels[i].Content = Global._toolSettings.DLCSyncData.SyncDataNew.SyncDataList[i];
            }
        }

        /// <summary>
        /// Only the two button tabs take their headers from the settings; the other tabs keep the
        /// headers set in the XAML.
        /// </summary>
        private void InitializeTabsFromXml()
        {
            FirstTab.Header = Global._toolSettings.FirstTab.Name;
            SecondTab.Header = Global._toolSettings.SecondTab.Name;

            SetTabVisibility(this.FirstTab, Global._toolSettings.FirstTab.TabVisibility);
            SetTabVisibility(this.SecondTab, Global._toolSettings.SecondTab.TabVisibility);
            SetTabVisibility(this.CheckoutTab, Global._toolSettings.CheckoutTab.TabVisibility);
            SetTabVisibility(this.TUCheckoutTab, Global._toolSettings.TUCheckoutTab.TabVisibility);
            SetTabVisibility(this.SyncTab, Global._toolSettings.SyncTab.TabVisibility);
            SetTabVisibility(this.TUSyncTab, Global._toolSettings.TUSyncTab.TabVisibility);
            SetTabVisibility(this.DLCSyncTab, Global._toolSettings.DLCSyncTab.TabVisibility);
            SetTabVisibility(this.CompilerTab, Global._toolSettings.CompilerTab.TabVisibility);

        }

        /// <summary>
        /// Maps the settings' visibility onto a tab item. Any TabVisibility other than HIDDEN or
        /// VISIBLE leaves the tab as it was, which on a refresh can be the state from the previous
        /// load.
        /// </summary>
        private void SetTabVisibility(System.Windows.Controls.TabItem curItem, TabVisibility curVisibility)
        {
            // Collapsed removes the tab header from the strip entirely instead of leaving an empty
            // gap.
            if (curVisibility == TabVisibility.HIDDEN)
            {
                curItem.Visibility = Visibility.Collapsed;
            }

            if (curVisibility == TabVisibility.VISIBLE)
            {
                curItem.Visibility = Visibility.Visible;
            }
        }



        /// <summary>
        /// Closes the window normally first and then shuts down the handler shared through Global.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Global._perforceHandler.shutDown();
        }

        #endregion

        #region Sync Tab
        /// <summary>
        /// Syncs the single Base slot whose button was clicked. The button's position in
        /// syncTabButtons selects both the settings entry and the slot key in the SyncItem.
        /// </summary>
        private void Sync_Button_Clicked(System.Object sender, System.Windows.RoutedEventArgs e)
        {


            Button senderButton = (Button)sender;

            List<string> curList = new List<string>();
            // FindIndex compares references, so only the exact button instances collected in
            // InitializeBuildWindow match.
            int index = syncTabButtons.FindIndex(a => a == senderButton);
            foreach (string location in Global._toolSettings.SyncTab.Buttons[index].Location)
            {
                string fileLoc = Global._utilities.SubstituteVariables(location);
                curList.Add(fileLoc);
            }

            // Only the clicked slot's entry in ToSync is set, so the sync covers just that slot's
            // substituted locations.
            SyncItem toSync = new SyncItem();
            toSync.ToSync[index] = curList;
            toSync.Target = SyncTarget.Base;
            if (Force_Grab.IsChecked.Value)
            {
                toSync.isForced = true;
            }
            // The call runs on the UI thread; what SyncBranch does with the item is up to
            // ButtonOperators.
            m_ButtonOperators.SyncBranch(toSync);
        }

        /// <summary>
        /// Works as Sync_Button_Clicked, but for the TU tab: its own button list, settings tab,
        /// force checkbox and SyncTarget.TU.
        /// </summary>
        private void TU_Sync_Button_Clicked(System.Object sender, System.Windows.RoutedEventArgs e)
        {


            Button senderButton = (Button)sender;

            List<string> curList = new List<string>();
            int index = syncTUTabButtons.FindIndex(a => a == senderButton);
            foreach (string location in Global._toolSettings.TUSyncTab.Buttons[index].Location)
            {
                string fileLoc = Global._utilities.SubstituteVariables(location);
                curList.Add(fileLoc);
            }

            SyncItem toSync = new SyncItem();
            toSync.ToSync[index] = curList;
            toSync.Target = SyncTarget.TU;
            if (TUForce_Grab.IsChecked.Value)
            {
                toSync.isForced = true;
            }

            m_ButtonOperators.SyncBranch(toSync);
        }

        /// <summary>
        /// Works as Sync_Button_Clicked, but for the DLC tab: its own button list, settings tab,
        /// force checkbox and SyncTarget.DLC.
        /// </summary>
        private void DLC_Sync_Button_Clicked(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            Button senderButton = (Button)sender;

            List<string> curList = new List<string>();
            int index = syncDLCTabButtons.FindIndex(a => a == senderButton);
            foreach (string location in Global._toolSettings.DLCSyncTab.Buttons[index].Location)
            {
                string fileLoc = Global._utilities.SubstituteVariables(location);
                curList.Add(fileLoc);
            }

            SyncItem toSync = new SyncItem();
            toSync.ToSync[index] = curList;
            toSync.Target = SyncTarget.DLC;
            if (DLCForce_Grab.IsChecked.Value)
            {
                toSync.isForced = true;
            }

            m_ButtonOperators.SyncBranch(toSync);
        }

        /// <summary>
        /// The status bar and its text are switched on once the window has loaded; the checkout
        /// handlers and UpdateStatusBar write to this text.
        /// </summary>
        private void On_Load(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            this.ShowStatusBar = true;
            this.ShowStatusText = true;
        }


        /// <summary>
        /// Checks out everything selected across the three checkout columns. Each selected name
        /// expands to its configured source paths, after variable substitution, and the whole list
        /// goes to the handler in one call.
        /// </summary>
        private void CheckOutSelection(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            // With nothing selected in any column the handler returns before the status text
            // changes.
            if (Checkout_1.SelectedItems.Count == 0 && Checkout_2.SelectedItems.Count == 0 && Checkout_3.SelectedItems.Count == 0)
            {
                return;
            }

            List<string> locationsToCheckout = new List<string>();
            // Each call appends to and returns the same list, so the three columns pile up into
            // one list in column order. Duplicate paths are kept.
            locationsToCheckout = MapCheckoutColumnToSelectedData(Global._toolSettings.CheckoutTab.FirstColumn, this.Checkout_1, locationsToCheckout);
            locationsToCheckout = MapCheckoutColumnToSelectedData(Global._toolSettings.CheckoutTab.SecondColumn, this.Checkout_2, locationsToCheckout);
            locationsToCheckout = MapCheckoutColumnToSelectedData(Global._toolSettings.CheckoutTab.ThirdColumn, this.Checkout_3, locationsToCheckout);
            this.StatusText = "Checking out files.";
            // The list is built on the UI thread, because it reads list box selections, and only
            // the handler call moves to the thread pool.
            Task.Run(() =>
            {
                Global._perforceHandler.CheckoutFilesAsync(locationsToCheckout);
            });
        }

        /// <summary>
        /// Works as CheckOutSelection, but reads the TU checkout boxes and TUCheckoutTab's columns.
        /// </summary>
        private void TUCheckOutSelection(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            if (TUCheckout_1.SelectedItems.Count == 0 && TUCheckout_2.SelectedItems.Count == 0 && TUCheckout_3.SelectedItems.Count == 0)
            {
                return;
            }

            List<string> locationsToCheckout = new List<string>();
            locationsToCheckout = MapCheckoutColumnToSelectedData(Global._toolSettings.TUCheckoutTab.FirstColumn, this.TUCheckout_1, locationsToCheckout);
            locationsToCheckout = MapCheckoutColumnToSelectedData(Global._toolSettings.TUCheckoutTab.SecondColumn, this.TUCheckout_2, locationsToCheckout);
            locationsToCheckout = MapCheckoutColumnToSelectedData(Global._toolSettings.TUCheckoutTab.ThirdColumn, this.TUCheckout_3, locationsToCheckout);
            this.StatusText = "Checking out files.";
            Task.Run(() =>
            {
                Global._perforceHandler.CheckoutFilesAsync(locationsToCheckout);
            });
        }
        #endregion

        #region Compiler
        /// <summary>
        /// Starts a "build" of the selected compiler items. The selected names from the three
        /// columns are resolved by GetBuildItems into compile objects, which are compiled off the
        /// UI thread.
        /// </summary>
        private void Button_Click_Compiler_Build(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            List<string> firstColumnItemNames = new List<string>();
            List<string> secondColumnItemNames = new List<string>();
            List<string> thirdColumnItemNames = new List<string>();

            // The build logs are backed up and cleared before the selection is checked, so a click
            // with nothing selected still does this.
            m_ButtonOperators.BackupThenClearBuildLogs();

            foreach (var items in Compile_FirstColumn.SelectedItems)
            {
                firstColumnItemNames.Add(items.ToString());
            }

            foreach (var items in Compile_SecondColumn.SelectedItems)
            {
                secondColumnItemNames.Add(items.ToString());
            }

            foreach (var items in Compile_ThirdColumn.SelectedItems)
            {
                thirdColumnItemNames.Add(items.ToString());
            }
            // The three name lists are passed apart, one per column, so GetBuildItems knows which
            // column each name came from.
            List<ICompilingObject> CompileObjectList = m_ButtonOperators.GetBuildItems(firstColumnItemNames, secondColumnItemNames, thirdColumnItemNames);

            // Both build buttons are disabled only when work actually starts. They stay disabled
            // until EnableBuildButtons is called.
            if (CompileObjectList.Count > 0)
            {
                Compiler_Build.IsEnabled = false;
                Compiler_RebuildThenBuildBuild.IsEnabled = false;
                // CompileObjectList is a local captured by the lambda, so the compile works on
                // this click's selection even if the user changes the boxes meanwhile.
                Task.Run(() => m_ButtonOperators.CompileListOfShadersAndExes("build", CompileObjectList));
            }
        }

        /// <summary>
        /// Identical to Button_Click_Compiler_Build except that the mode string passed to the
        /// compile is "rebuild".
        /// </summary>
        private void Button_Click_Compiler_ReBuild(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            List<string> firstColumnItemNames = new List<string>();
            List<string> secondColumnItemNames = new List<string>();
            List<string> thirdColumnItemNames = new List<string>();

            m_ButtonOperators.BackupThenClearBuildLogs();

            foreach (var items in Compile_FirstColumn.SelectedItems)
            {
                firstColumnItemNames.Add(items.ToString());
            }

            foreach (var items in Compile_SecondColumn.SelectedItems)
            {
                secondColumnItemNames.Add(items.ToString());
            }

            foreach (var items in Compile_ThirdColumn.SelectedItems)
            {
                thirdColumnItemNames.Add(items.ToString());
            }
            List<ICompilingObject> CompileObjectList = m_ButtonOperators.GetBuildItems(firstColumnItemNames, secondColumnItemNames, thirdColumnItemNames);

            if (CompileObjectList.Count > 0)
            {
                Compiler_Build.IsEnabled = false;
                Compiler_RebuildThenBuildBuild.IsEnabled = false;
                Task.Run(() => m_ButtonOperators.CompileListOfShadersAndExes("rebuild", CompileObjectList));
            }
        }

        /// <summary>
        /// Only raises the stop flag in the shared ButtonOperators; it does not re-enable the build
        /// buttons itself.
        /// </summary>
        private void Button_Click_Compiler_StopBuild(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            m_ButtonOperators.SetStopCompile(true);
        }

        #endregion

        #region Tool

        /// <summary>
        /// Shared click handler for the buttons of both button tabs. It finds which list holds the
        /// sender to choose the settings tab and entry, then runs that entry's command with its
        /// arguments.
        /// </summary>
        private void FirstTabButtonClicked(object sender, RoutedEventArgs e)
        {
            Button senderButton = (Button)sender;

            int index = -1;
            ButtonTab senderParsedTab = Global._toolSettings.FirstTab;

            // The first tab is checked first; a button found there never reaches the SecondTab
            // branch.
            if (firstTabButtons.IndexOf(senderButton) >= 0)
            {
                index = firstTabButtons.IndexOf(senderButton);
                senderParsedTab = Global._toolSettings.FirstTab;
            }
            else if (secondTabButtons.IndexOf(senderButton) >= 0)
            {
                index = secondTabButtons.IndexOf(senderButton);
                senderParsedTab = Global._toolSettings.SecondTab;
            }


            // Command and Args both go through SubstituteVariables, so they may hold the same
            // variables as sync and checkout locations.
            ButtonData toolToRun = senderParsedTab.Buttons[index];
            string exePath = Global._utilities.SubstituteVariables(toolToRun.Command);
            string args = Global._utilities.SubstituteVariables(toolToRun.Args);

            // A command that is empty after substitution, or that names no existing file, does
            // nothing and gives no feedback.
            if (exePath != "" && File.Exists(exePath))
            {
                FileOperators fileOperator = new FileOperators();
                // Arguments are split on single spaces, so an argument holding a space becomes
                // two, and an argument string of "" yields one empty entry.
                fileOperator.RunBatfile(exePath, args.Split(new char[] { ' ' }).ToList());
            }
        }
        #endregion

        #region SyncTabOperators

        /// <summary>
        /// Copies each Base slot's "new" changelist over its "old" one and writes the whole
        /// settings object back to the XML. The Old list is indexed by the New list's count, so it
        /// must hold at least as many entries.
        /// </summary>
        private void Save_Previous_Sync_Clicked(System.Object sender, System.Windows.RoutedEventArgs e)
        {

            for (int i = 0; i < Global._toolSettings.BaseSyncData.SyncDataNew.SyncDataList.Count; i++)
            {
                Global._toolSettings.BaseSyncData.SyncDataOld.SyncDataList[i] = Global._toolSettings.BaseSyncData.SyncDataNew.SyncDataList[i];
            }
            // SaveXml writes all of Global._toolSettings, not just this tab's data, so any other
            // in-memory change is saved too.
            XmlParser.SaveXml(Global._toolSettings);
        }

        /// <summary>
        /// Same as Save_Previous_Sync_Clicked for TUSyncData.
        /// </summary>
        private void TU_Save_Previous_Sync_Clicked(System.Object sender, System.Windows.RoutedEventArgs e)
        {

            for (int i = 0; i < Global._toolSettings.TUSyncData.SyncDataNew.SyncDataList.Count; i++)
            {
                Global._toolSettings.TUSyncData.SyncDataOld.SyncDataList[i] = Global._toolSettings.TUSyncData.SyncDataNew.SyncDataList[i];
            }
            XmlParser.SaveXml(Global._toolSettings);
        }

        /// <summary>
        /// Same as Save_Previous_Sync_Clicked for DLCSyncData.
        /// </summary>
        private void DLC_Save_Previous_Sync_Clicked(System.Object sender, System.Windows.RoutedEventArgs e)
        {

            for (int i = 0; i < Global._toolSettings.DLCSyncData.SyncDataNew.SyncDataList.Count; i++)
            {
                Global._toolSettings.DLCSyncData.SyncDataOld.SyncDataList[i] = Global._toolSettings.DLCSyncData.SyncDataNew.SyncDataList[i];
            }
            XmlParser.SaveXml(Global._toolSettings);
        }

        #endregion

        #region Bugstar
        /// <summary>
        /// Generates a prebuild report for whichever of the Base, TU and DLC areas are ticked,
        /// together with any extra changelists typed into the text box.
        /// </summary>
        private void Button_Click_Bugstar_Report(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            Button senderButton = (Button)sender;
            // The report type is the last space-separated word of the button text. "Prebuild
            // Report Text" gives "Text", and "Prebuild Report Email" gives "Email".
            string[] curStrings = senderButton.Content.ToString().Split(new char[] { ' ' });
            string type = curStrings[curStrings.Length - 1];

            // The checkbox and text box values are read here, on the UI thread, since WPF controls
            // cannot be read from the Task.Run thread.
            bool isBase = SyncGeneration.IsChecked.Value;
            bool isTU = TUSyncGeneration.IsChecked.Value;
            bool isDLC = DLCSyncGeneration.IsChecked.Value;
            // The text is split on '\n' only, so an empty box gives a list with one empty string.
            List<string> additionalCLs = Bugstar_Additional_CLs.Text.Split(new char[] { '\n' }).ToList();
            Task.Run(() => m_ButtonOperators.GeneratePrebuildReport(isBase, isTU, isDLC, additionalCLs, type));
        }

        #endregion

        #region "syncAllButtons"

        /// <summary>
        /// Syncs every Base slot that has at least one location, one SyncItem per slot, all with
        /// the same force setting.
        /// </summary>
        private void Sync_Button_Clicked_All(System.Object sender, System.Windows.RoutedEventArgs e)
        {



            List<SyncItem> toSyncList = new List<SyncItem>();

            for (int i = 0; i < Global._toolSettings.SyncTab.Buttons.Count; i++)
            {
                List<string> curList = new List<string>();
                foreach (string location in Global._toolSettings.SyncTab.Buttons[i].Location)
                {
                    curList.Add(Global._utilities.SubstituteVariables(location));
                }

                // Only the location count is tested here, so a slot with locations but a blank
                // name, whose button InitializeButtonsFromXml hid, is still synced.
                if (curList.Count > 0)
                {
                    SyncItem toSync = new SyncItem();
                    toSync.ToSync[i] = curList;
                    toSync.Target = SyncTarget.Base;
                    if (Force_Grab.IsChecked.Value)
                    {
                        toSync.isForced = true;
                    }
                    toSyncList.Add(toSync);
                }
            }

            // The items are built first and then handed over one by one in slot order; for slots 0
            // and 2 with locations, SyncBranch gets the slot 0 item and then the slot 2 item.
            foreach (var toSync in toSyncList)
            {
                m_ButtonOperators.SyncBranch(toSync);
            }
        }

        /// <summary>
        /// Works as Sync_Button_Clicked_All, but over TUSyncTab with SyncTarget.TU and the TU force
        /// checkbox.
        /// </summary>
        private void TUSync_Button_Clicked_All(System.Object sender, System.Windows.RoutedEventArgs e)
        {



            List<SyncItem> toSyncList = new List<SyncItem>();

            for (int i = 0; i < Global._toolSettings.TUSyncTab.Buttons.Count; i++)
            {
                List<string> curList = new List<string>();
                foreach (string location in Global._toolSettings.TUSyncTab.Buttons[i].Location)
                {
                    curList.Add(Global._utilities.SubstituteVariables(location));
                }

                if (curList.Count > 0)
                {
                    SyncItem toSync = new SyncItem();
                    toSync.ToSync[i] = curList;
                    toSync.Target = SyncTarget.TU;
                    if (TUForce_Grab.IsChecked.Value)
                    {
                        toSync.isForced = true;
                    }
                    toSyncList.Add(toSync);
                }
            }

            foreach (var toSync in toSyncList)
            {
                m_ButtonOperators.SyncBranch(toSync);
            }
        }

        /// <summary>
        /// Works as Sync_Button_Clicked_All, but over DLCSyncTab with SyncTarget.DLC and the DLC
        /// force checkbox.
        /// </summary>
        private void DLCSync_Button_Clicked_All(System.Object sender, System.Windows.RoutedEventArgs e)
        {



            List<SyncItem> toSyncList = new List<SyncItem>();

            for (int i = 0; i < Global._toolSettings.DLCSyncTab.Buttons.Count; i++)
            {
                List<string> curList = new List<string>();
                foreach (string location in Global._toolSettings.DLCSyncTab.Buttons[i].Location)
                {
                    curList.Add(Global._utilities.SubstituteVariables(location));
                }

                if (curList.Count > 0)
                {
                    SyncItem toSync = new SyncItem();
                    toSync.ToSync[i] = curList;
                    toSync.Target = SyncTarget.DLC;
                    if (DLCForce_Grab.IsChecked.Value)
                    {
                        toSync.isForced = true;
                    }
                    toSyncList.Add(toSync);
                }
            }

            foreach (var toSync in toSyncList)
            {
                m_ButtonOperators.SyncBranch(toSync);
            }
        }
        #endregion

        /// <summary>
        /// Opens a ManualSyncEditor for the Base target, passing the current slot names in slot
        /// order so that the editor's position i matches sync slot i.
        /// </summary>
        private void ManuallyEditValues(object sender, RoutedEventArgs e)
        {
            List<string> labelNames = new List<string>();
            foreach (Label curLabel in syncNameLabels)
            {
                // The null-conditional keeps unnamed slots, whose Content is null, in the list as
                // null entries rather than skipping them, so positions stay aligned.
                labelNames.Add(curLabel.Content?.ToString());
            }

            // Show is modeless, so the main window stays usable while the editor is open.
            ManualSyncEditor manualSyncEditor = new ManualSyncEditor(SyncTarget.Base, labelNames);
            manualSyncEditor.Show();
        }

        private void TUManuallyEditValues(object sender, RoutedEventArgs e)
        {
            List<string> labelNames = new List<string>();
            foreach (Label curLabel in syncTUNameLabels)
            {
                labelNames.Add(curLabel.Content?.ToString());
            }

            ManualSyncEditor manualSyncEditor = new ManualSyncEditor(SyncTarget.TU, labelNames);
            manualSyncEditor.Show();
        }

        private void DLCManuallyEditValues(object sender, RoutedEventArgs e)
        {
            List<string> labelNames = new List<string>();
            foreach (Label curLabel in syncDLCNameLabels)
            {
                labelNames.Add(curLabel.Content?.ToString());
            }

            ManualSyncEditor manualSyncEditor = new ManualSyncEditor(SyncTarget.DLC, labelNames);
            manualSyncEditor.Show();
        }

        /// <summary>
        /// Puts the text of GenerateCutoffText on the system clipboard, replacing its previous
        /// content.
        /// </summary>
        private void CopyAllCutoffs(object sender, RoutedEventArgs e)
        {
            String allCutofftext = GenerateCutoffText();
            System.Windows.Clipboard.SetText(allCutofftext);
        }

        /// <summary>
        /// Re-reads the settings file into Global._toolSettings and rebuilds every list, label, box
        /// and tab from it.
        /// </summary>
        private void RefreshFromXml(object sender, RoutedEventArgs e)
        {

            // The global is replaced before InitializeBuildWindow runs, because every loader reads
            // Global._toolSettings.
            Global._toolSettings = XmlParser.ParseXml();
            InitializeBuildWindow();
        }


        /// <summary>
        /// Reconciles the paths behind the items selected in the second checkout column only. It
        /// runs off the UI thread and does nothing when that column has no selection.
        /// </summary>
        private void ReconcileShaders(object sender, RoutedEventArgs e)
        {
            List<string> locationsToReconcile = new List<string>();
            // The list passed in is empty, so the result holds just this column's substituted
            // sources.
            locationsToReconcile = MapCheckoutColumnToSelectedData(Global._toolSettings.CheckoutTab.SecondColumn, this.Checkout_2, locationsToReconcile);
            if (locationsToReconcile.Count > 0)
            {
                Task.Run(() =>
                {
                    Global._perforceHandler.ReconcileShaders(locationsToReconcile);
                });
            }
        }

        /// <summary>
        /// Keeps compiler prerequisites selected. When an item is newly selected, every name in its
        /// semicolon-separated PreRequisiteNames that is not yet selected is added to the same list
        /// box's selection.
        /// </summary>
        private void Compile_Column_Selected(object sender, SelectionChangedEventArgs e)
        {
            List<String> curSelected = new List<String>();

            ListBox curListBox = sender as ListBox;


            foreach (var items in curListBox.SelectedItems)
            {
                curSelected.Add(items.ToString());
            }

            // The column is found from the list box's XAML name: a name containing "First",
            // "Second" or "Third" maps to that column of CompilerTab, and any other name returns
            // without change.
            string compilerColumnName = curListBox.Name;
            CompilerColumn toSearch = null;
            if (compilerColumnName.Contains("First"))
            {
                toSearch = Global._toolSettings.CompilerTab.FirstColumn;
            }
            else if (compilerColumnName.Contains("Second"))
            {
                toSearch = Global._toolSettings.CompilerTab.SecondColumn;
            }
            else if (compilerColumnName.Contains("Third"))
            {
                toSearch = Global._toolSettings.CompilerTab.ThirdColumn;
            }

            if (toSearch != null)
            {
                // a new item has been selected
                foreach (string addedItemName in e.AddedItems)
                {
                    // search for it
                    foreach (CompilerItem curItem in toSearch.Items)
                    {
                        // matchedItem is curItem only when its name is among the current
                        // selection. This limits the work to selected items before comparing
                        // against the added name.
                        CompilerItem matchedItem = String.IsNullOrWhiteSpace(curSelected.FirstOrDefault(i => curItem.Name == i)) ? null : curItem;
                        if (matchedItem != null)
                        {
                            // The match ignores case, so an added "Shaders" triggers the
                            // prerequisites of an item named "shaders".
                            if (String.Equals(matchedItem.Name, addedItemName, StringComparison.OrdinalIgnoreCase))
                            {
                                // search for any pre requisites:
                                IEnumerable<string> curEnumerable = curItem.PreRequisiteNames?.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                                if (curEnumerable != null && curEnumerable.Any())
                                {
                                    // there are pre requisites to check if they are selected
                                    foreach (string curString in curEnumerable)
                                    {
                                        // curSelected is a snapshot taken before any adds, so a
                                        // prerequisite listed twice, or shared by two items added
                                        // together, can be added more than once.
                                        if (curSelected.IndexOf(curString.Trim()) < 0)
                                        {
                                            // Adding to SelectedItems raises SelectionChanged
                                            // again, so each added prerequisite has its own
                                            // prerequisites handled by the nested call. For "B"
                                            // with PreRequisiteNames "A; C", A and C are selected
                                            // as well.
                                            curListBox.SelectedItems.Add(curString);
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }
            else
            {
                return;
            }
        }
        #region public Methods
        /// <summary>
        /// Each SyncResult lists one changelist per sync slot, with -1 meaning the slot was not
        /// synced. Each value is written to the label of its own slot.
        /// </summary>
        public void UpdateSyncLabels(List<KeyValuePair<SyncTarget, SyncResult>> ToUpdate)
        {
            // Each pair carries a SyncResult, and the label list is chosen from that result's own
            // Target, not from the pair's key.
            System.Collections.Generic.IEnumerator<KeyValuePair<SyncTarget, SyncResult>> pairEnumerator = ToUpdate.GetEnumerator();
            while (pairEnumerator.MoveNext())
            {
                List<int> curResults = pairEnumerator.Current.Value.Results;

                for (int slot = 0; slot < curResults.Count; slot++)
                {
                    int changeValue = curResults[slot];
                    if (changeValue != -1)
                    {
                        // A Target other than Base, DLC or TU updates no label.
                        if (pairEnumerator.Current.Value.Target == SyncTarget.Base)
                        {
                            // For Results [-1, 1200, -1], label 1 is set to "1200".
                            this.syncTabLabels[slot].Content = changeValue.ToString();

                        }
                        else if (pairEnumerator.Current.Value.Target == SyncTarget.DLC)
                        {
                            this.syncDLCTabLabels[slot].Content = changeValue.ToString();
                        }
                        else if (pairEnumerator.Current.Value.Target == SyncTarget.TU)
                        {
                            this.syncTUTabLabels[slot].Content = changeValue.ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the text of the status bar switched on in On_Load.
        /// </summary>
        public void UpdateStatusBar(string statusText)
        {
            this.StatusText = statusText;
        }

        /// <summary>
        /// The counterpart to the disabling in the two build handlers; the window itself never
        /// calls it, so a build that never reports back leaves both buttons disabled.
        /// </summary>
        public void EnableBuildButtons()
        {
            this.Compiler_Build.IsEnabled = true;
            this.Compiler_RebuildThenBuildBuild.IsEnabled = true;
        }


        #endregion
        #region private Methods

        /// <summary>
        /// Expands each selected name in a checkout list box into the sources configured for it in
        /// the given column, substitutes variables in each, appends them to curList and returns
        /// that same list.
        /// </summary>
        private List<string> MapCheckoutColumnToSelectedData(CheckoutColumn curColumn, ListBox curBox, List<string> curList)
        {
            foreach (var item in curBox.SelectedItems)
            {
                // XmlParser resolves a selected display name back to the column item of that name
                // and gives its source locations.
                foreach (var location in XmlParser.GetColumnSourcesFromName(curColumn, item.ToString()))
                {
                    string fileLoc = Global._utilities.SubstituteVariables(location.ToString());
                    curList.Add(fileLoc);
                }
            }
            // The list passed in is returned after being added to, not a copy, which is why the
            // callers can chain the calls.
            return curList;
        }

        /// <summary>
        /// Builds plain text listing the stored "new" changelist of every slot of the three sync
        /// areas, one line per slot, using the slot's name label.
        /// </summary>
        private string GenerateCutoffText()
        {
            string cutoffText = "";
            cutoffText += "Base:\n";
            for (int i = 0; i < Global._toolSettings.BaseSyncData.SyncDataNew.SyncDataList.Count; ++i)
            {
                // Slots holding -1 are left out. For Base [1200, -1] with first slot named "Code",
                // the section reads "Base:\nCode: 1200\n".
                if (Global._toolSettings.BaseSyncData.SyncDataNew.SyncDataList[i] != -1)
                {
                    cutoffText += String.Format("{0}: {1}\n", syncNameLabels[i].Content, Global._toolSettings.BaseSyncData.SyncDataNew.SyncDataList[i]);
                }
            }
            // Each header is written even when its section has no lines, so the text always holds
            // all three headers.
            cutoffText += "\nTitleupdate:\n";
            for (int i = 0; i < Global._toolSettings.TUSyncData.SyncDataNew.SyncDataList.Count; ++i)
            {
                if (Global._toolSettings.TUSyncData.SyncDataNew.SyncDataList[i] != -1)
                {
                    cutoffText += String.Format("{0}: {1}\n", syncTUNameLabels[i].Content, Global._toolSettings.TUSyncData.SyncDataNew.SyncDataList[i]);
                }
            }
            cutoffText += "\nDLC:\n";
            for (int i = 0; i < Global._toolSettings.DLCSyncData.SyncDataNew.SyncDataList.Count; ++i)
            {
                if (Global._toolSettings.DLCSyncData.SyncDataNew.SyncDataList[i] != -1)
                {
                    cutoffText += String.Format("{0}: {1}\n", syncDLCNameLabels[i].Content, Global._toolSettings.DLCSyncData.SyncDataNew.SyncDataList[i]);
                }
            }
            return cutoffText;
        }

        #endregion

    }

}
