using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace BuildTeamTool
{
    /// <summary>
    /// Starts tools and checks files for the buttons and the build.
    /// </summary>
    public class FileOperators
    {
        /// <summary>
        /// Starts the tool with the arguments, rejoined with spaces, from the tool's own folder and
        /// returns without waiting for it.
        /// </summary>
        public void RunBatfile(string file, List<string> args)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(file, String.Join(" ", args));
            startInfo.WorkingDirectory = Path.GetDirectoryName(file);
            startInfo.UseShellExecute = false;
            Process.Start(startInfo);
        }

        public bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                if (File.Exists(file.FullName))
                {
                    // An exclusive read open fails with IOException while another handle holds the
                    // file, and that is taken as locked. A missing file counts as unlocked.
                    stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
                }
            }
            catch (IOException)
            {
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }
    }
}
