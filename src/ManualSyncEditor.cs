/*
 * Shows a window of ten rows holding the current and previous changelist numbers stored in the
 * tool settings for one sync target, lets the user edit them, and saves them back. The constructor
 * gathers the text boxes and labels of each column into lists in row order, and both filling and
 * saving walk those lists by the same index, so row i maps to entry i of each list. Saving builds
 * a fresh settings record, puts it in place of the target's record only if every row is valid,
 * writes the settings XML and closes.
 */
#region Using_Statements
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using RSG.Editor.Controls;
using RSG.Base.Logging;
using RSG.Editor;
#endregion

namespace BuildTeamTool
{
	/// <summary>
	/// Interaction logic for ManualSyncEditor.xaml
	/// </summary>
	public partial class ManualSyncEditor : RsBasicMainWindow
	{
		/// <summary>
		/// Chooses which of the three sync-data sets in Global._toolSettings is shown and replaced.
		/// </summary>
		SyncTarget toEdit { get; set; }
		private List<TextBox> curSyncList { get; set; }
		private List<TextBox> preSyncList { get; set; }
		private List<Label> labelSyncList { get; set; }

		public ManualSyncEditor(SyncTarget forEdit, List<string> labels)
		{
			this.InitializeComponent();
			toEdit = forEdit;

			curSyncList = new List<TextBox>();
			preSyncList = new List<TextBox>();
			labelSyncList = new List<Label>();

			// The Add order fixes the row index: curCl1 is index 0 and curCl10 is index 9, and
			// preSyncList and labelSyncList follow the same order.
			curSyncList.Add(this.curCl1); curSyncList.Add(this.curCl2); curSyncList.Add(this.curCl3); curSyncList.Add(this.curCl4); curSyncList.Add(this.curCl5);
			curSyncList.Add(this.curCl6); curSyncList.Add(this.curCl7); curSyncList.Add(this.curCl8); curSyncList.Add(this.curCl9); curSyncList.Add(this.curCl10);

			preSyncList.Add(this.preCl1); preSyncList.Add(this.preCl2); preSyncList.Add(this.preCl3); preSyncList.Add(this.preCl4); preSyncList.Add(this.preCl5);
			preSyncList.Add(this.preCl6); preSyncList.Add(this.preCl7); preSyncList.Add(this.preCl8); preSyncList.Add(this.preCl9); preSyncList.Add(this.preCl10);

			labelSyncList.Add(this.identifier1); labelSyncList.Add(this.identifier2); labelSyncList.Add(this.identifier3); labelSyncList.Add(this.identifier4); labelSyncList.Add(this.identifier5);
			labelSyncList.Add(this.identifier6); labelSyncList.Add(this.identifier7); labelSyncList.Add(this.identifier8); labelSyncList.Add(this.identifier9); labelSyncList.Add(this.identifier10);

			UpdateUIValues(labels);

			base.ShowMainMenu = false;
			base.ShowToolBarTray = false;
		}

		/// <summary>
		/// Fills row i from entry i of the target's new and old lists and sets its label from
		/// labels[i], so those lists and labels must hold at least ten entries each. An unmatched
		/// target leaves the boxes empty but still sets the labels.
		/// </summary>
		private void UpdateUIValues(List<string> labels)
		{
			for (int i = 0; i < curSyncList.Count; i++)
			{
				if (this.toEdit == SyncTarget.TU)
				{
					curSyncList[i].Text = Global._toolSettings.TUSyncData.SyncDataNew.SyncDataList[i].ToString();
					preSyncList[i].Text = Global._toolSettings.TUSyncData.SyncDataOld.SyncDataList[i].ToString();
				}
				else if (this.toEdit == SyncTarget.Base)
				{
					curSyncList[i].Text = Global._toolSettings.BaseSyncData.SyncDataNew.SyncDataList[i].ToString();
					preSyncList[i].Text = Global._toolSettings.BaseSyncData.SyncDataOld.SyncDataList[i].ToString();
				}
				else if (this.toEdit == SyncTarget.DLC)
				{
					curSyncList[i].Text = Global._toolSettings.DLCSyncData.SyncDataNew.SyncDataList[i].ToString();
					preSyncList[i].Text = Global._toolSettings.DLCSyncData.SyncDataOld.SyncDataList[i].ToString();
				}
				labelSyncList[i].Content = labels[i];
			}
		}

		/// <summary>
		/// Every row is first set to -1 and then overwritten by its parsed value. The first bad row
		/// shows one message and stops the loop, and nothing is saved.
		/// </summary>
		private void SaveEdittedXml(object sender, RoutedEventArgs e)
		{
			SyncOverallData newData = new SyncOverallData();
			newData.SyncDataNew = new SyncData();
			newData.SyncDataNew.SyncDataList = new List<int>();

			newData.SyncDataOld = new SyncData();
			newData.SyncDataOld.SyncDataList = new List<int>();

			bool hasFailed = false;
			for (int i = 0; i < this.curSyncList.Count; i++)
			{
				newData.SyncDataNew.SyncDataList.Add(-1);
				newData.SyncDataOld.SyncDataList.Add(-1);

				// A blank box is written back as "-1" in the window itself, so it reads and saves
				// as -1.
				if (String.IsNullOrWhiteSpace(this.curSyncList[i].Text)) curSyncList[i].Text = "-1";
				if (String.IsNullOrWhiteSpace(this.preSyncList[i].Text)) preSyncList[i].Text = "-1";

				try
				{
					// Int32.Parse throws for text such as "abc" and for values out of range such
					// as "99999999999". Both cases are caught.
					newData.SyncDataNew.SyncDataList[i] = Int32.Parse(this.curSyncList[i].Text);
				}
				catch (Exception)
				{
					RsMessageBox.Show("Error parsing data to save. Please ensure they are all numbers", "Error saving.", MessageBoxButton.OK);
					hasFailed = true;
					break;
				}

				try
				{
					newData.SyncDataOld.SyncDataList[i] = Int32.Parse(this.preSyncList[i].Text);
				}
				catch (Exception)
				{
					RsMessageBox.Show("Error parsing data to save. Please ensure they are all numbers", "Error saving.", MessageBoxButton.OK);
					hasFailed = true;
					break;
				}

				// Previous must not exceed current: previous 120 with current 100 is rejected,
				// while 100 and 100, or -1 and -1 for an unused row, pass.
				if (newData.SyncDataOld.SyncDataList[i] > newData.SyncDataNew.SyncDataList[i])
				{
					RsMessageBox.Show("Error parsing data to save. Current CL value lower than Previous CL value detected.", "Error saving.", MessageBoxButton.OK);
					hasFailed = true;
					break;
				}
			}

			if (!hasFailed)
			{
				// The whole record is replaced, so both lists come only from this window. If
				// toEdit matches none of the three targets, the settings are written unchanged and
				// the window still closes.
				if (this.toEdit == SyncTarget.TU)
				{
					Global._toolSettings.TUSyncData = newData;
				}
				else if (this.toEdit == SyncTarget.Base)
				{
					Global._toolSettings.BaseSyncData = newData;
				}
				else if (this.toEdit == SyncTarget.DLC)
				{
					Global._toolSettings.DLCSyncData = newData;
				}

				XmlParser.SaveXml(Global._toolSettings);
				this.Close();
			}
		}

		private void CancelEdit(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
