using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Process = System.Diagnostics.Process;

namespace BuildTeamTool
{
    public enum BuildType
    {
        CODE,
        SCRIPT,
        SHADER,
        EXECUTION,
        NULL
    };

    // ReSharper disable once InconsistentNaming
    internal delegate void WriteLogsToFileDelegate(String file, String stringToAppend);

    /// <summary>
    /// Refreshes the current change and branch display.
    /// </summary>
    internal delegate void UpdateCurrentCLBranchDelegate();

    internal delegate void UpdateTextBoxCallbackDelegate(String stringToAppend);

    internal delegate void UpdateStatusDelegate(String toUpdate);

    /// <summary>
    /// When append is true the text is added to the existing description instead of replacing it.
    /// </summary>
    internal delegate void UpdateDescriptionDelegate(String toUpdate, bool append=false);

    internal delegate void HideDelegate(Boolean isWindowVisible);

    internal delegate void CloseWindow(object source);

    internal delegate void UpdateOutputWindowStatusText(String updateMessage);

    internal delegate void RemoveOutputWindowDelegate();

    internal delegate void ClearContentsDelegate();

    internal delegate void CloseOutputWindow();

    internal delegate void UpdateMainWindowStatusText(String text);

    /// <summary>
    /// Returns the text now shown in the output window.
    /// </summary>
    internal delegate String GetCurrentTextfromOutputDelegate();

    public interface ICompilingObject
    {
        Dictionary<String, String> OverrideEnvironment { get; set; }
        String processName { get; set; }
        /// <summary>
        /// Relative cost of the process; how it is used is not shown here.
        /// </summary>
        int objectweight { get; set; }
    }

    /// <summary>
    /// Common part of the compiling objects. Two objects are equal when they are of the same kind
    /// and name, so an item picked twice is compiled once.
    /// </summary>
    public abstract class CompilingObject : ICompilingObject
    {
        public Dictionary<String, String> OverrideEnvironment { get; set; }
        public String processName { get; set; }
        public int objectweight { get; set; }

        public override bool Equals(object obj)
        {
            return obj != null && obj.GetType() == GetType() && ((CompilingObject)obj).processName == processName;
        }

        public override int GetHashCode()
        {
            return (processName ?? "").GetHashCode();
        }
    }

    /// <summary>
    /// A code project built with Visual Studio, MSBuild or an override compiler.
    /// </summary>
    public class CompilerObject : CompilingObject
    {
        /// <summary>
        /// "/Build" or "/Rebuild".
        /// </summary>
        public String compileType { get; set; }
        public String Project { get; set; }
        public String Config { get; set; }
        public String Platform { get; set; }
        public String OverrideCompilerExe { get; set; }
    }

    /// <summary>
    /// A script project built with MSBuild.
    /// </summary>
    public class ScriptObject : CompilingObject
    {
        /// <summary>
        /// "Build" or "Rebuild", the MSBuild target.
        /// </summary>
        public String compileType { get; set; }
        public String Project { get; set; }
        public String Config { get; set; }
        public String Platform { get; set; }
    }

    /// <summary>
    /// A shader project built by its batch file.
    /// </summary>
    public class ShaderObject : CompilingObject
    {
        /// <summary>
        /// "rebuild" or "cleanbuild", the batch file's first argument.
        /// </summary>
        public String compileType { get; set; }
        public String Project { get; set; }
    }

    /// <summary>
    /// A command run through the command shell.
    /// </summary>
    public class ExecutionObject : CompilingObject
    {
        public String Command { get; set; }
    }

    public enum TabVisibility
    {
        VISIBLE,
        HIDDEN
    };

    /// <summary>
    /// Checked before a sync or checkout starts so that only one worker of each kind runs at a
    /// time.
    /// </summary>
    public enum WorkerStatus
    {
        IDLE,
        RUNNING
    }
}
