using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Media;
using RSG.Editor;

namespace BuildTeamTool
{
    /// <summary>
    /// Turns compiler items into compiling objects and runs their builds, showing the output in the
    /// output window and writing it to a log per item.
    /// </summary>
    public class CompilerOperators
    {
        /// <summary>
        /// The open output window, or null; OutputWindow.window_Closed clears it.
        /// </summary>
        public OutputWindow ow;

        private volatile bool stopCompile = false;
        private volatile bool buildCompleteSeen = false;
        private string[] completeFlags = new string[0];

        #region Compiling objects
        /// <summary>
        /// Builds the object for the item's Type; project paths come from the item or else from the
        /// tab's Configuration, with $() tokens expanded. Returns null for any other type.
        /// </summary>
        public ICompilingObject GetCompilerObjectFromItem(CompilerItem item)
        {
            CompileConfiguration config = Global._toolSettings.CompilerTab.Configuration;
            CompilingObject ret;
            switch (item.Type)
            {
                case BuildType.CODE:
                    ret = new CompilerObject
                    {
                        Project = Substitute(item.CodeProject ?? config.CodeProject),
                        Config = item.Config,
                        Platform = item.Platform,
                        OverrideCompilerExe = Substitute(item.OverrideCompilerExe)
                    };
                    break;
                case BuildType.SCRIPT:
                    ret = new ScriptObject { Project = Substitute(item.ScriptProject ?? config.ScriptProject), Config = item.Config, Platform = item.Platform };
                    break;
                case BuildType.SHADER:
                    ret = new ShaderObject { Project = Substitute(item.ShaderProject ?? config.ShaderProject) };
                    break;
                case BuildType.EXECUTION:
                    ret = new ExecutionObject { Command = Substitute(item.Command) };
                    break;
                default:
                    return null;
            }
            ret.processName = item.Name;
            ret.objectweight = item.Priority;
            // NAME=value pairs split on ';' as PreRequisites are; a pair without '=' is skipped.
            ret.OverrideEnvironment = new Dictionary<string, string>();
            foreach (string pair in (item.OverrideEnvironment ?? "").Split(';'))
            {
                int equals = pair.IndexOf('=');
                if (equals > 0)
                {
                    ret.OverrideEnvironment[pair.Substring(0, equals).Trim()] = Substitute(pair.Substring(equals + 1).Trim());
                }
            }
            return ret;
        }

        private string Substitute(string input)
        {
            return String.IsNullOrWhiteSpace(input) ? null : Global._utilities.SubstituteVariables(input);
        }
        #endregion

        #region Compiles
        /// <summary>
        /// Builds a code project: with OverrideCompilerExe when set, else MSBuild when
        /// CodeUseMsBuild is "true", else Visual Studio's devenv.
        /// </summary>
        public string CompileSelectedConfiguration(CompilerObject item, string logLocation)
        {
            CompileConfiguration config = Global._toolSettings.CompilerTab.Configuration;
            string exe = "devenv.com";
            string args = String.Format("\"{0}\" {1} \"{2}|{3}\" {4}", item.Project, item.compileType, item.Config, item.Platform, config.CodeCompileFlags);
            if (!String.IsNullOrWhiteSpace(item.OverrideCompilerExe))
            {
                exe = item.OverrideCompilerExe;
            }
            else if (config.CodeUseMsBuild == "true")
            {
                exe = "MSBuild.exe";
                args = MsBuildArguments(item.Project, item.compileType.TrimStart('/'), item.Config, item.Platform) + " " + config.CodeCompileFlags;
            }
            return RunCompile(item, exe, args, logLocation, config.CodeCompileCompleteFlags);
        }

        public string CompileSelectedScripts(string Flag, ScriptObject item, string logLocation)
        {
            return RunCompile(item, "MSBuild.exe", MsBuildArguments(item.Project, item.compileType, item.Config, item.Platform), logLocation, null);
        }

        /// <summary>
        /// Runs the shader project's batch file with rebuild or cleanbuild and the shader flags.
        /// </summary>
        public string CompileSelectedShader(string Flag, ShaderObject item, string logLocation)
        {
            CompileConfiguration config = Global._toolSettings.CompilerTab.Configuration;
            return RunCompile(item, item.Project, item.compileType + " " + config.ShaderCompileFlags, logLocation, config.ShaderCompileCompleteFlags);
        }

        public string CompileSelectedExecutable(ExecutionObject item, string logLocation)
        {
            return RunCompile(item, "cmd.exe", "/c " + item.Command, logLocation, null);
        }

        private string MsBuildArguments(string project, string target, string config, string platform)
        {
            return String.Format("\"{0}\" /t:{1} /p:Configuration=\"{2}\" /p:Platform=\"{3}\"", project, target, config, platform);
        }

        /// <summary>
        /// Runs one build process with the item's environment, sends its output to the output window
        /// as it comes and writes it all to the item's log. Returns null on success, the item's
        /// processName on failure, or "User Cancelled Build" once the stop flag is set.
        /// </summary>
        private string RunCompile(ICompilingObject item, string exe, string args, string logLocation, string flags)
        {
            // Items after a stop are not started.
            if (stopCompile)
            {
                return "User Cancelled Build";
            }
            string logFile = Path.Combine(logLocation, item.processName + ".log");
            if (ow == null)
            {
                DispatcherHelper.InvokeOnUI(() =>
                {
                    ow = new OutputWindow(this, logFile);
                    ow.Show();
                });
            }
            OutputWindow output = ow;
            output.updateoutputfilereference(logFile);

            completeFlags = (flags ?? "").Split(';').Where(f => !String.IsNullOrWhiteSpace(f)).ToArray();
            buildCompleteSeen = false;

            StringBuilder log = new StringBuilder();
            ProcessStartInfo startInfo = new ProcessStartInfo(exe, args);
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            if (Path.IsPathRooted(exe))
            {
                // A tool given by its path, such as the shader batch file, runs from its own folder.
                startInfo.WorkingDirectory = Path.GetDirectoryName(exe);
            }
            foreach (KeyValuePair<string, string> env in item.OverrideEnvironment)
            {
                startInfo.Environment[env.Key] = env.Value;
            }

            DataReceivedEventHandler received = (sender, e) =>
            {
                if (e.Data != null)
                {
                    lock (log)
                    {
                        log.AppendLine(e.Data);
                    }
                    output.updatestring(e.Data + "\n", false, Colors.White);
                }
            };

            string ret = null;
            try
            {
                using (Process process = new Process())
                {
                    process.StartInfo = startInfo;
                    process.OutputDataReceived += received;
                    process.ErrorDataReceived += received;
                    process.Start();
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    while (!process.WaitForExit(200))
                    {
                        if (stopCompile)
                        {
                            process.Kill(true);
                            ret = "User Cancelled Build";
                            break;
                        }
                    }
                    process.WaitForExit();
                    if (ret == null && (process.ExitCode != 0 || (completeFlags.Length > 0 && !buildCompleteSeen)))
                    {
                        ret = item.processName;
                    }
                }
            }
            catch (Exception ex)
            {
                Global._log.ErrorCtx("CompilerOperators", "Could not run {0}: {1}", exe, ex.Message);
                log.AppendLine(ex.Message);
                ret = item.processName;
            }
            output.WriteLogsToFile(output.logfile, log.ToString());
            return ret;
        }

        /// <summary>
        /// Notes when the output shows one of the configured complete flags, which the build needs
        /// beside a zero exit code when flags are configured.
        /// </summary>
        public void CheckIfBuildSuccessfull(string output)
        {
            if (completeFlags.Any(f => output.Contains(f)))
            {
                buildCompleteSeen = true;
            }
        }
        #endregion

        public void SetStopCompileFlag(bool stop)
        {
            stopCompile = stop;
        }

        /// <summary>
        /// Closes the output window on the UI thread; its Closed handler clears ow.
        /// </summary>
        public void RemoveOutputWindow()
        {
            DispatcherHelper.InvokeOnUI(() =>
            {
                if (ow != null)
                {
                    ow.window_closing = true;
                    ow.ClearContents();
                    ow.Close();
                }
            });
        }
    }
}
