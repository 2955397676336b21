// Stand-in for the maker's RSG framework (RSG.Base.Logging): the log interface the program
// writes to, and the file log that the application creates.
using System;
using System.IO;

namespace RSG.Base.Logging
{
    /// <summary>
    /// A log that takes messages and errors, each with the context it came from.
    /// </summary>
    public interface ILog
    {
        void MessageCtx(String context, String format, params object[] args);
        void ErrorCtx(String context, String format, params object[] args);
    }

    /// <summary>
    /// Writes timestamped lines with their level and context to a file in the temp folder.
    /// </summary>
    public class FileLog : ILog
    {
        private readonly object _sync = new object();

        public String FileName { get; private set; }

        public FileLog(String name)
        {
            FileName = Path.Combine(Path.GetTempPath(), name + ".log");
        }

        public void MessageCtx(String context, String format, params object[] args)
        {
            Write("Message", context, format, args);
        }

        public void ErrorCtx(String context, String format, params object[] args)
        {
            Write("Error", context, format, args);
        }

        private void Write(String level, String context, String format, object[] args)
        {
            // Text without arguments is written as it stands, so braces in it need no escaping.
            String text = (args == null || args.Length == 0) ? format : String.Format(format, args);
            String line = String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}", DateTime.Now, level, context, text);
            lock (_sync)
            {
                File.AppendAllText(FileName, line + Environment.NewLine);
            }
        }
    }
}
