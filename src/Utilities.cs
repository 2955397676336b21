using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using RSG.Base.Logging;
using RSG.Editor;

namespace BuildTeamTool
{
    /// <summary>
    /// Holds branch paths read from environment variables and the $() token table used to expand
    /// paths from the settings file.
    /// </summary>
    public class Utilities
    {
        public string ASSETS { get; set; }
        public string SCRIPTBRANCH { get; set; }
        public string CODEBRANCH { get; set; }
        public string BUILDBRANCH { get; set; }
        public string RAGEBRANCH { get; set; }
        public string COMPANIONBRANCH { get; set; }
        public string TOOLBRANCH { get; set; }
        public string PROJROOT { get; set; }
        public string BRANCH { get; set; }
        public string CURRENTEXELOCATION { get; set; } //Current Exe's Location
        public List<KeyValuePair<string, string>> SubstMapping { get; set; } //List that holds the key/value pairs

        public Utilities(ILog _log)
        {
            // Grab Current Exe Location
            CURRENTEXELOCATION = Directory.GetParent(Assembly.GetEntryAssembly().Location).FullName;
            // Setup vars
            string branch = Environment.GetEnvironmentVariable("RS_SCRIPTBRANCH").Split('\\').Last();
            // Throws if RS_SCRIPTBRANCH is unset, so construction needs it; e.g.
            // "X:\proj\script\dev" yields "dev".
            _log.MessageCtx("Utilities", $"Branch calculated as {branch}");
            _log.MessageCtx("Utilities", "Branchlist");
            SCRIPTBRANCH = Environment.GetEnvironmentVariable("RS_SCRIPTBRANCH");
            CODEBRANCH = Environment.GetEnvironmentVariable("RS_CODEBRANCH");
            BUILDBRANCH = Environment.GetEnvironmentVariable("RS_BUILDBRANCH");
            RAGEBRANCH = Environment.GetEnvironmentVariable("RAGE_DIR");
            TOOLBRANCH = Environment.GetEnvironmentVariable("RS_TOOLSROOT");
            PROJROOT = Environment.GetEnvironmentVariable("RS_PROJROOT");
            BRANCH = branch;
            // Create new List and Add required Key/Value pairs
            SubstMapping = new List<KeyValuePair<string, string>>();
            SubstMapping.Add(new KeyValuePair<string, string>("$(ScriptRoot)", SCRIPTBRANCH));
            SubstMapping.Add(new KeyValuePair<string, string>("$(CodeRoot)", CODEBRANCH));
            SubstMapping.Add(new KeyValuePair<string, string>("$(BuildBranch)", BUILDBRANCH));
            SubstMapping.Add(new KeyValuePair<string, string>("$(RageRoot)", RAGEBRANCH));
            SubstMapping.Add(new KeyValuePair<string, string>("$(ToolsRoot)", TOOLBRANCH));
            // Needs Global._toolSettings loaded first. With no mapping whose Branch matches
            // (case-insensitive), $(Assets) maps to null.
            SubstMapping.Add(new KeyValuePair<string, string>("$(Assets)", Global._toolSettings.AssetMappingInfo.AssetMapping.Where(a => a.Branch.Equals(branch, StringComparison.OrdinalIgnoreCase)).FirstOrDefault()?.Asset));
            SubstMapping.Add(new KeyValuePair<string, string>("$(ProjRoot)", PROJROOT));
            // Tokens are replaced in list order, so a value containing another token is only
            // expanded if that token comes later.
            SubstMapping.Add(new KeyValuePair<string, string>("$(Branch)", BRANCH));
        }

        /// <summary>
        /// Replaces the $() variables in a string with their mapped values
        /// </summary>
        /// <param name="input">Full string that contains variables to replace</param>
        /// <returns>Fixed string, with the $() variables substituted out for what is in _SubstMapping</returns>
        public string SubstituteVariables(string input)
        {
            string tmp = input;
            foreach (var kv in SubstMapping)
            {
                // A null value removes the token, because string.Replace treats a null replacement
                // as empty.
                tmp = tmp.Replace(kv.Key, kv.Value);
            }
            return tmp;
        }

        /// <summary>
        /// Updates the main window's status text on the UI thread
        /// </summary>
        /// <param name="toDisplay">Text to show in the status bar</param>
        public void UpdateStatusTextOnMainWindow(string toDisplay)
        {
            // Queued on the UI thread so it can be called from worker threads; it returns before
            // the text changes.
            DispatcherHelper.BeginInvokeOnUI(() => FindMainWindowAndUpdateStatusText(toDisplay), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Finds the main window and sets its status text
        /// </summary>
        /// <param name="toDisplay">Text to show in the status bar</param>
        private void FindMainWindowAndUpdateStatusText(string toDisplay)
        {
            // Assumes the main window is a BuildMainWindow; any other window type makes this cast
            // throw.
            BuildMainWindow viewModel = (BuildMainWindow)Application.Current.MainWindow;
            viewModel.UpdateStatusBar(toDisplay);
        }
    }
}
