/*
 * Sets up the program's global settings, log and Utilities the way the application does, then
 * tests them. ProgramStart.Run copies the shipped settings file to the program's folder and points
 * each root variable at a per-process temp root. It then parses the settings, creates the log, and
 * builds Utilities, which expands tokens from those variables. Each test calls Run again, which
 * resets the shared state before use.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BuildTeamTool;
using RSG.Base.Logging;
using Xunit;

// Tests share the program's static Global state and the process environment.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BuildTeamTool.Tests
{
    /// <summary>
    /// Starts the program's settings and Utilities as BuildTeamToolApp does.
    /// </summary>
    public static class ProgramStart
    {
        /// <summary>
        /// Under a test runner the entry assembly is the runner's, so this folder can differ from
        /// AppContext.BaseDirectory, which is used as the copy source.
        /// </summary>
        public static readonly string OutputFolder = Directory.GetParent(Assembly.GetEntryAssembly().Location).ToString();

        /// <summary>
        /// The root is set once per process, so every test that calls Run sees the same paths.
        /// </summary>
        public static string Root = Path.Combine(Path.GetTempPath(), "btt-" + Guid.NewGuid().ToString("N"));

        public static void Run()
        {
            // The program reads the settings from its exe folder joined with a backslash.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "BuildTeamToolSettings.xml"), OutputFolder + @"\BuildTeamToolSettings.xml", true);
            // Roots are joined with backslashes to match the paths the program builds and the
            // tests compare against.
            Environment.SetEnvironmentVariable("RS_SCRIPTBRANCH", Root + @"\script\dev");
            Environment.SetEnvironmentVariable("RS_CODEBRANCH", Root + @"\code");
            Environment.SetEnvironmentVariable("RS_BUILDBRANCH", Root + @"\build");
            Environment.SetEnvironmentVariable("RAGE_DIR", Root + @"\rage");
            Environment.SetEnvironmentVariable("RS_TOOLSROOT", Root + @"\tools");
            Environment.SetEnvironmentVariable("RS_PROJROOT", Root);
            // Settings are parsed only after the variables are set, and Global._log is set before
            // Utilities because Utilities receives it.
            Global._toolSettings = XmlParser.ParseXml();
            Global._log = new FileLog("BuildTeamToolTests");
            Global._utilities = new Utilities(Global._log);
        }
    }

    public class SettingsTests
    {
        [Fact]
        public void ShippedSettingsLoadWithinTheWindowsLimitsAndSaveBack()
        {
            ProgramStart.Run();
            ToolSettings settings = Global._toolSettings;

            foreach (ButtonTab tab in new[] { settings.FirstTab, settings.SecondTab })
            {
                // Limits: each button tab has 1 to 40 buttons, and each sync tab has 1 to 10.
                Assert.InRange(tab.Buttons.Count, 1, 40);
                Assert.Contains(tab.Buttons, b => !string.IsNullOrWhiteSpace(b.Name) && !string.IsNullOrWhiteSpace(b.Command) && b.Args != null);
            }
            foreach (SyncTab tab in new[] { settings.SyncTab, settings.TUSyncTab, settings.DLCSyncTab })
            {
                Assert.InRange(tab.Buttons.Count, 1, 10);
                Assert.All(tab.Buttons, b => Assert.NotNull(b.Location));
                Assert.Contains(tab.Buttons, b => !string.IsNullOrWhiteSpace(b.Name) && b.Location.Count > 0);
            }
            foreach (SyncOverallData data in new[] { settings.BaseSyncData, settings.TUSyncData, settings.DLCSyncData })
            {
                // Each sync set keeps exactly 10 new and 10 old values.
                Assert.Equal(10, data.SyncDataNew.SyncDataList.Count);
                Assert.Equal(10, data.SyncDataOld.SyncDataList.Count);
            }
            Assert.Contains(settings.CompilerTab.ThirdColumn.Items, i => !string.IsNullOrEmpty(i.PreRequisiteNames));

            // One sync value and one checkout item's sources are changed and saved, then the
            // settings are parsed again from disk so both changes must survive the round trip.
            settings.BaseSyncData.SyncDataNew.SyncDataList[3] = 1234;
            settings.CheckoutTab.FirstColumn.Items[0].Sources.Add("extra");
            XmlParser.SaveXml(settings);
            ToolSettings reloaded = XmlParser.ParseXml();

            Assert.Equal(1234, reloaded.BaseSyncData.SyncDataNew.SyncDataList[3]);
            ColumnItem item = settings.CheckoutTab.FirstColumn.Items[0];
            // The reloaded sources are looked up by the item's name and must include the added
            // "extra".
            Assert.Equal(item.Sources, reloaded.CheckoutTab.FirstColumn.GetColumnSourcesFromName(item.Name));
        }

        [Fact]
        public void UtilitiesExpandsEveryTokenFromTheEnvironmentAndTheBranchMapping()
        {
            ProgramStart.Run();
            string root = ProgramStart.Root;

            Assert.Equal("dev", Global._utilities.BRANCH);
            // Each token maps to a variable set in Run. $(Assets) is expected as Root\assets
            // although Run sets no assets variable, and $(Branch) matches BRANCH.
            Assert.Equal(root + @"\script\dev|" + root + @"\code|" + root + @"\build|" + root + @"\rage|" + root + @"\tools|" + root + @"\assets|" + root + "|dev",
                Global._utilities.SubstituteVariables("$(ScriptRoot)|$(CodeRoot)|$(BuildBranch)|$(RageRoot)|$(ToolsRoot)|$(Assets)|$(ProjRoot)|$(Branch)"));
        }
    }
}
