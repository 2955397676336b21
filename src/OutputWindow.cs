/*
 * Shows build output in a window that collects text into a shared buffer and flushes it to the
 * document on a 500 ms timer. updatestring appends under outputLock and passes each piece to
 * CompilerOperators for its success check. The timer's Elapsed handler runs on a thread pool
 * thread and starts updateText, which marshals to the UI thread and appends and empties the buffer
 * under the same lock. Closing the window clears the CompilerOperators reference to it and
 * disposes the timer. It also writes log text to a file and sets the status bar.
 */
#region Using_Statements
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;
using System.Windows.Threading;
using System.Timers;
using System.Threading;
using RSG.Editor.Controls;
using System.Threading.Tasks;
using RSG.Editor;
#endregion

namespace BuildTeamTool
{
	/// <summary>
	/// Interaction logic for OutputWindow.xaml
	/// </summary>
	public partial class OutputWindow : RsBasicMainWindow
	{
		/// <summary>
		/// Read by the timer handler; while it is true, no flush is started.
		/// </summary>
		public bool window_closing = false;
		public CompilerOperators compops;
		public string logfile;

		private System.Timers.Timer time;
		private string outputupdatetext;
		private readonly object outputLock = new object();
		private readonly FileOperators fileOps = new FileOperators();


		public OutputWindow(CompilerOperators compOpRef, string logFile)
		{
			this.InitializeComponent();
			this.compops = compOpRef;
			this.logfile = logFile;
			this.Closed += this.window_Closed;
			base.ShowMainMenu = false;
			base.ShowToolBarTray = false;
			base.CanCloseWindowWithButton = false;

			// With a 500 ms interval, all output appended in between is added to the document as
			// one run per flush.
			this.time = new System.Timers.Timer();
			this.time.Elapsed += new ElapsedEventHandler(this.UpdateStringAsChunkofText);
			this.time.Interval = 500.0;
			this.time.Start();
		}

		public void updateoutputfilereference(string updatedlogFile)
		{
			// A path not starting with CURRENTEXELOCATION is joined under it, so "logs/build.txt"
			// becomes that folder plus "logs/build.txt". The check is a plain string prefix match.
			if (!updatedlogFile.StartsWith(Global._utilities.CURRENTEXELOCATION))
			{
				updatedlogFile = System.IO.Path.Combine(Global._utilities.CURRENTEXELOCATION, updatedlogFile);
			}
			this.logfile = updatedlogFile;

		}

		public void updatestring(string stringToAppendToTextBox, bool clear, System.Windows.Media.Color color)
		{
			// Clearing stops the timer and empties the buffer. The next non-clear call restarts
			// the timer, because Enabled is then false.
			if (clear == true)
			{
				this.time.Stop();
				this.ClearContents();
				this.outputupdatetext = "";
			}
			else
			{
				if (this.time != null && this.time.Enabled == false)
				{
					this.time.Start();
				}
				lock (this.outputLock)
				{
					this.outputupdatetext += stringToAppendToTextBox;
				}
				this.compops.CheckIfBuildSuccessfull(stringToAppendToTextBox);
			}

		}

		#region ClearContents
		public void ClearContents()
		{
			this.time.Stop();
		}
		#endregion

		/*--------------------------------------------
		* Function Name: WriteLogsToFile
		* Functionality: saves all logs to a .txt file
		* Params: target file path and log text
		*/
		#region WriteLogsToFile
		public void WriteLogsToFile(string file, string sb)
		{
			// Calls from other threads are re-run synchronously on the UI thread, so the file work
			// below happens there.
			if (!this.Dispatcher.CheckAccess())
			{
				WriteLogsToFileDelegate d = new WriteLogsToFileDelegate( WriteLogsToFile );
				this.Dispatcher.Invoke(d, new object[] { file, sb });
				return;
			}
			try
			{
				if (!File.Exists(file))
				{
					File.Create(file).Close();
				}

				FileInfo info = new FileInfo(file);

				// Polls the lock check up to 300 times back to back with no wait. One more check
				// then decides: if the file is still locked, nothing is written and nothing is
				// logged.
				int tryer = 0;
				while (fileOps.IsFileLocked(info))
				{
					tryer++;
					if (tryer == 300)
					{
						break;
					}
				}

				if (!fileOps.IsFileLocked(info))
				{
					// WriteAllText replaces the whole file content with sb.
					File.WriteAllText(file, sb.ToString());
				}
			}
			catch (Exception ex)
			{
				// Any failure in creating, checking or writing is logged with the file path and
				// not rethrown.
				Global._log.ErrorCtx("OutputWindow", "Could not write the log {0}: {1}", file, ex.Message);
			}
		}
		#endregion

		public void UpdateStatusBar(string updateMessage)
		{
			// Marshals the assignment to the UI thread, so it can be called from any thread.
			DispatcherHelper.InvokeOnUI<string>(() => this.StatusText = updateMessage);
		}

		#region AppendText
		private void AppendText(string text, string color)
		{
			if (String.IsNullOrWhiteSpace(text))
			{
				return;
			}
			var bc = new BrushConverter();
			// A range whose start and end are both at ContentEnd inserts the text at the end of
			// the document, and the foreground set on it colors only the new text.
			TextRange tr = new TextRange(Output_TextBox.Document.ContentEnd, Output_TextBox.Document.ContentEnd);
			tr.Text = text;
			try
			{
				// ConvertFromString throws FormatException for a name it cannot read, and the text
				// then keeps the document's default color.
				tr.ApplyPropertyValue(TextElement.ForegroundProperty, bc.ConvertFromString(color));
			}
			catch (FormatException) { }
		}
		#endregion

		#region updateText
		private void updateText(string stringToAppendToTextBox)
		{
			// Off the UI thread the call is re-run through Dispatcher.Invoke, which blocks the
			// timer's task until the flush is done.
			if (!Output_TextBox.Dispatcher.CheckAccess())
			{
				UpdateTextBoxCallbackDelegate d = new UpdateTextBoxCallbackDelegate( updateText );
				this.Dispatcher.Invoke(d, new object[] { stringToAppendToTextBox });
			}
			else
			{
				// The whole shared buffer is appended, whatever argument was passed, and is then
				// reset, under the lock updatestring appends with, so no text is lost between.
				lock (this.outputLock)
				{
					this.AppendText(this.outputupdatetext, "white");

					Output_TextBox.ScrollToEnd();
					this.outputupdatetext = "";
				}
			}
		}
		#endregion

		#region UpdateStringAsChunkofText
		public async void UpdateStringAsChunkofText(object source, System.Timers.ElapsedEventArgs e)
		{
			// Empty ticks and a closing window start no work. Task.Run moves the blocking Invoke
			// off the timer thread, and this async void handler returns at the await.
			if (this.outputupdatetext != "" && window_closing == false)
			{
				await Task.Run(() => updateText(this.outputupdatetext));
			}
		}
		#endregion

		// http://stackoverflow.com/questions/677236/wpf-custom-window-without-borders-but-with-sizing-grip
		/// <summary>
		/// Capture mouse drag via mouse down and mouse up events of form.
		/// </summary>
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			// DragMove lets the window be moved by pressing the left button anywhere on it that a
			// child does not handle.
			this.DragMove();
		}

		public void window_Closed(object sender, EventArgs e)
		{
			// Clearing ow drops the CompilerOperators reference to this window once it is closed.
			this.compops.ow = null;
			// The timer is released with the window, so it neither fires on nor holds it.
			this.time.Dispose();
			this.time = null;
		}
	}
}
