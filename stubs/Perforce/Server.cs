// Stand-in for the Perforce server that Perforce's .NET client API talks to. No server can be had,
// so it works on plain local folders that a user or a test seeds by writing files.
//
// Settings (read when the service or connection is created)
//   P4PORT    the server folder
//   P4CLIENT  the workspace folder that //depot/... maps onto (//depot/a/b.txt <-> P4CLIENT/a/b.txt)
//   P4USER    the user name
//
// The server folder
//   <N>/depot/a/b.txt     submitted change N: each file it added or changed, at its depot path
//                         (//depot/a/b.txt) without the leading "//"
//   <N>.txt               the description of submitted change N
//   pending/<N>.txt       the description of pending change N
//   pending/<N>.opened    the files opened in pending change N, one a line: "<action> <depot path>"
//                         with action edit, add or delete (N = 0 is the default change)
//   A depot file's head is its version in the highest-numbered change folder holding it. A new
//   pending change takes the next number above every submitted and pending one; a change is
//   pending while pending/<N>.txt exists. Opened files are left alone by sync. Paths may use
//   '/' or '\'; a local path outside P4CLIENT matches nothing; "..." matches everything below a
//   folder; "%40" stands for "@".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Opened = System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<int, Perforce.P4.FileAction>>;

[assembly: InternalsVisibleTo("RSG.Editor.Controls")]

namespace Perforce.P4
{
    /// <summary>
    /// One line of a command's output; Code is 0 except for messages callers look for.
    /// </summary>
    internal class ServerMessage
    {
        public int Code;
        public String Text;
        public bool IsError;
    }

    /// <summary>
    /// Runs the commands on the server folder and the workspace folder.
    /// </summary>
    internal class Server
    {
        #region Fields
        private static readonly object Lock = new object();
        public readonly String Root = Environment.GetEnvironmentVariable("P4PORT");
        public readonly String Client = Environment.GetEnvironmentVariable("P4CLIENT");
        public readonly String User = Environment.GetEnvironmentVariable("P4USER");
        #endregion // Fields

        #region Paths
        /// <summary>
        /// The depot form of a depot or local path (wildcards kept), or null outside the workspace.
        /// </summary>
        public String ToDepot(String path)
        {
            String p = path.Replace("%40", "@").Replace('\\', '/');
            String root = Client.Replace('\\', '/').TrimEnd('/') + "/";
            return p.StartsWith("//") ? p
                : p.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? "//depot/" + p.Substring(root.Length) : null;
        }

        /// <summary>
        /// The workspace path of a //depot path, or null for other depots.
        /// </summary>
        public String ToLocal(String depotPath)
        {
            return depotPath.StartsWith("//depot/", StringComparison.OrdinalIgnoreCase)
                ? Path.Combine(Client, depotPath.Substring(8).Replace('/', Path.DirectorySeparatorChar)) : null;
        }

        private static Func<String, bool> Matcher(String depotPattern)
        {
            Regex regex = new Regex("^" + Regex.Escape(depotPattern ?? "").Replace(@"\.\.\.", ".*") + "$", RegexOptions.IgnoreCase);
            return d => depotPattern != null && regex.IsMatch(d);
        }

        private String HeadFile(String depotPath, int change)
        {
            return Path.Combine(Root, change.ToString(), depotPath.Substring(2).Replace('/', Path.DirectorySeparatorChar));
        }
        #endregion // Paths

        #region Store
        /// <summary>
        /// The change numbers named by the folders and .txt files in a folder.
        /// </summary>
        private List<int> Numbers(String folder)
        {
            return !Directory.Exists(folder) ? new List<int>() : Directory.GetFiles(folder, "*.txt").Concat(Directory.GetDirectories(folder))
                .Select(Path.GetFileNameWithoutExtension).Where(s => Int32.TryParse(s, out int _)).Select(Int32.Parse).Distinct().ToList();
        }

        /// <summary>
        /// The depot paths of the files submitted change N added or changed.
        /// </summary>
        private IEnumerable<String> FilesOf(int change)
        {
            String folder = Path.Combine(Root, change.ToString());
            return !Directory.Exists(folder) ? Enumerable.Empty<String>() : Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .Select(f => "//" + Path.GetRelativePath(folder, f).Replace('\\', '/'));
        }

        /// <summary>
        /// Each depot file with its head change.
        /// </summary>
        private Dictionary<String, int> Heads()
        {
            Dictionary<String, int> heads = new Dictionary<String, int>(StringComparer.OrdinalIgnoreCase);
            foreach (int change in Numbers(Root).OrderBy(n => n))
            {
                foreach (String file in FilesOf(change))
                {
                    heads[file] = change;
                }
            }
            return heads;
        }

        /// <summary>
        /// Every opened file by depot path, with its change and action.
        /// </summary>
        private Opened ReadOpened()
        {
            Opened opened = new Opened(StringComparer.OrdinalIgnoreCase);
            String folder = Path.Combine(Root, "pending");
            foreach (String file in Directory.Exists(folder) ? Directory.GetFiles(folder, "*.opened") : new String[0])
            {
                foreach (String line in File.ReadAllLines(file).Where(l => l.Trim().Length > 0))
                {
                    String[] parts = line.Trim().Split(new[] { ' ' }, 2);
                    opened[parts[1].Trim()] = Open(Int32.Parse(Path.GetFileNameWithoutExtension(file)), (FileAction)Enum.Parse(typeof(FileAction), parts[0], true));
                }
            }
            return opened;
        }

        private void WriteOpened(Opened opened)
        {
            String folder = Path.Combine(Root, "pending");
            Directory.CreateDirectory(folder);
            foreach (String file in Directory.GetFiles(folder, "*.opened"))
            {
                File.Delete(file);
            }
            foreach (var change in opened.GroupBy(o => o.Value.Key))
            {
                File.WriteAllLines(Path.Combine(folder, change.Key + ".opened"), change.Select(o => Name(o.Value.Value) + " " + o.Key));
            }
        }

        private static KeyValuePair<int, FileAction> Open(int change, FileAction action)
        {
            return new KeyValuePair<int, FileAction>(change, action);
        }

        private static String Name(FileAction action)
        {
            return action.ToString().ToLowerInvariant();
        }

        private static ServerMessage Message(String text, bool isError, int code = 0)
        {
            return new ServerMessage { Text = text, IsError = isError, Code = code };
        }
        #endregion // Store

        #region Commands
        /// <summary>
        /// Runs "sync [-f] files" or "edit [-c N] files"; cancelled is asked between files.
        /// </summary>
        public List<ServerMessage> Run(String cmd, String[] args, Func<bool> cancelled)
        {
            int c = Array.IndexOf(args, "-c");
            String[] files = args.Where((a, i) => a != "-f" && i != c && (c < 0 || i != c + 1)).ToArray();
            switch (cmd)
            {
                case "sync":
                    return Sync(args.Contains("-f"), files, cancelled);
                case "edit":
                    return Edit(c >= 0 ? Int32.Parse(args[c + 1]) : -1, files);
                default:
                    throw new P4Exception(String.Format("Unknown command '{0}'.", cmd));
            }
        }

        /// <summary>
        /// Copies the head of each matching file into the workspace, read-only. Opened files are
        /// left alone; a writable one that is not opened is refused unless forced.
        /// </summary>
        public List<ServerMessage> Sync(bool force, String[] paths, Func<bool> cancelled)
        {
            List<ServerMessage> messages = new List<ServerMessage>();
            Dictionary<String, int> heads = Heads();
            Opened opened = ReadOpened();
            foreach (String path in paths)
            {
                List<String> files = heads.Keys.Where(Matcher(ToDepot(path))).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToList();
                if (files.Count == 0)
                {
                    messages.Add(Message(path + " - no such file(s).", true));
                }
                foreach (String file in files)
                {
                    if (cancelled())
                    {
                        throw new P4Exception("Command cancelled.");
                    }
                    String local = ToLocal(file);
                    if (local == null || opened.ContainsKey(file))
                    {
                        continue;
                    }
                    if (File.Exists(local))
                    {
                        if (!force && !File.GetAttributes(local).HasFlag(FileAttributes.ReadOnly))
                        {
                            messages.Add(Message("Can't clobber writable file " + local, true));
                            continue;
                        }
                        File.SetAttributes(local, FileAttributes.Normal);
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(local));
                    File.Copy(HeadFile(file, heads[file]), local, true);
                    File.SetAttributes(local, FileAttributes.ReadOnly);
                }
            }
            return messages;
        }

        /// <summary>
        /// Opens each matching file for edit in the change (-1: no -c, the default change 0) and
        /// makes its local file writable, restoring the head if it is missing. A file opened for
        /// delete is refused into a numbered change, and otherwise reopened for edit in its own.
        /// </summary>
        public List<ServerMessage> Edit(int change, String[] paths)
        {
            List<ServerMessage> messages = new List<ServerMessage>();
            lock (Lock)
            {
                Dictionary<String, int> heads = Heads();
                Opened opened = ReadOpened();
                foreach (String path in paths)
                {
                    List<String> files = heads.Keys.Concat(opened.Keys).Where(Matcher(ToDepot(path))).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                    if (files.Count == 0)
                    {
                        messages.Add(Message(path + " - file(s) not on client.", true));
                    }
                    foreach (String file in files)
                    {
                        KeyValuePair<int, FileAction> open;
                        bool deleted = opened.TryGetValue(file, out open) && open.Value == FileAction.Delete;
                        if (open.Value != FileAction.None && !deleted)
                        {
                            messages.Add(Message(file + " - currently opened for " + Name(open.Value), false));
                            continue;
                        }
                        if (deleted && change > 0)
                        {
                            messages.Add(Message(String.Format("{0} - can't change from delete to edit in change {1}; it is opened for delete in change {2}", file, change, open.Key), true, 301996322));
                            continue;
                        }
                        opened[file] = Open(deleted ? open.Key : Math.Max(change, 0), FileAction.Edit);
                        String local = ToLocal(file);
                        if (!File.Exists(local) && heads.ContainsKey(file))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(local));
                            File.Copy(HeadFile(file, heads[file]), local);
                        }
                        File.SetAttributes(local, FileAttributes.Normal);
                        messages.Add(Message(file + (deleted ? " - reopened for edit" : " - opened for edit"), false));
                    }
                }
                WriteOpened(opened);
            }
            return messages;
        }

        /// <summary>
        /// Opens in the change, for add, edit or delete, each matching workspace file that differs
        /// from its depot head and is not opened yet.
        /// </summary>
        public List<ServerMessage> Reconcile(int change, String[] paths)
        {
            List<ServerMessage> messages = new List<ServerMessage>();
            lock (Lock)
            {
                Dictionary<String, int> heads = Heads();
                Opened opened = ReadOpened();
                foreach (String pattern in paths.Select(ToDepot))
                {
                    foreach (String file in heads.Keys.Concat(LocalFiles(pattern)).Where(Matcher(pattern)).Distinct(StringComparer.OrdinalIgnoreCase).ToList())
                    {
                        String local = ToLocal(file);
                        if (local == null || opened.ContainsKey(file))
                        {
                            continue;
                        }
                        FileAction action = !heads.ContainsKey(file) ? FileAction.Add
                            : !File.Exists(local) ? FileAction.Delete
                            : !File.ReadAllBytes(local).SequenceEqual(File.ReadAllBytes(HeadFile(file, heads[file]))) ? FileAction.Edit
                            : FileAction.None;
                        if (action != FileAction.None)
                        {
                            opened[file] = Open(change, action);
                            messages.Add(Message(file + " - opened for " + Name(action), false));
                        }
                    }
                }
                WriteOpened(opened);
            }
            return messages;
        }

        /// <summary>
        /// The depot paths of the workspace files below the part of a //depot pattern before "...".
        /// </summary>
        private IEnumerable<String> LocalFiles(String pattern)
        {
            int cut = pattern == null ? -1 : pattern.IndexOf("...");
            String folder = cut < 0 ? null : ToLocal(pattern.Substring(0, pattern.LastIndexOf('/', cut) + 1));
            if (folder == null)
            {
                return pattern != null && ToLocal(pattern) != null && File.Exists(ToLocal(pattern)) ? new[] { pattern } : new String[0];
            }
            return !Directory.Exists(folder) ? new String[0] : Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .Select(f => "//depot/" + Path.GetRelativePath(Client, f).Replace('\\', '/'));
        }

        /// <summary>
        /// One entry per matching depot file or opened file, at most max (0 or less: no limit).
        /// </summary>
        public List<FileMetaData> Fstat(String[] paths, int max)
        {
            Dictionary<String, int> heads = Heads();
            Opened opened = ReadOpened();
            IEnumerable<FileMetaData> found = paths
                .SelectMany(p => heads.Keys.Concat(opened.Keys).Where(Matcher(ToDepot(p))))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                .Select(f => new FileMetaData { DepotPath = new DepotPath(f), Action = opened.ContainsKey(f) ? opened[f].Value : FileAction.None });
            return (max > 0 ? found.Take(max) : found).ToList();
        }

        /// <summary>
        /// The changes touching files matched by the specs within each spec's range (both ends
        /// included), newest first; pending ones too unless submittedOnly. Without full, only the
        /// description's first line.
        /// </summary>
        public List<Changelist> Changes(FileSpec[] specs, bool full, int max, bool submittedOnly)
        {
            Opened opened = ReadOpened();
            List<int> found = new List<int>();
            foreach (FileSpec spec in specs)
            {
                Func<String, bool> match = Matcher(ToDepot(spec.DepotPath.Path));
                int from = spec.Version != null ? spec.Version.Lower.ChangelistId : 0;
                int to = spec.Version != null ? spec.Version.Upper.ChangelistId : Int32.MaxValue;
                found.AddRange(Numbers(Root).Where(n => n >= from && n <= to && FilesOf(n).Any(match)));
                if (!submittedOnly)
                {
                    found.AddRange(opened.Where(o => o.Value.Key > 0 && match(o.Key)).Select(o => o.Value.Key));
                }
            }
            IEnumerable<Changelist> changes = found.Distinct().OrderByDescending(n => n).Select(n => GetChange(n, full));
            return (max > 0 ? changes.Take(max) : changes).ToList();
        }

        /// <summary>
        /// Creates a pending change with the next free number and the description.
        /// </summary>
        public int CreateChange(String description)
        {
            lock (Lock)
            {
                int change = Numbers(Root).Concat(Numbers(Path.Combine(Root, "pending"))).DefaultIfEmpty(0).Max() + 1;
                Directory.CreateDirectory(Path.Combine(Root, "pending"));
                File.WriteAllText(Path.Combine(Root, "pending", change + ".txt"), description);
                return change;
            }
        }

        /// <summary>
        /// A pending or submitted change by number, or null.
        /// </summary>
        public Changelist FindChange(int change)
        {
            return Numbers(Path.Combine(Root, "pending")).Concat(Numbers(Root)).Contains(change) ? GetChange(change, true) : null;
        }

        /// <summary>
        /// A pending or submitted change by number.
        /// </summary>
        public Changelist GetChange(int change, bool full)
        {
            String file = Path.Combine(Root, "pending", change + ".txt");
            bool pending = File.Exists(file);
            if (!pending)
            {
                file = Path.Combine(Root, change + ".txt");
                if (!File.Exists(file) && !Directory.Exists(Path.Combine(Root, change.ToString())))
                {
                    throw new P4Exception(String.Format("Change {0} unknown.", change));
                }
            }
            String text = File.Exists(file) ? File.ReadAllText(file).TrimEnd() : String.Empty;
            return new Changelist { Id = change, Description = full ? text : text.Split('\n')[0].TrimEnd('\r'), Pending = pending };
        }
        #endregion // Commands
    }
}
