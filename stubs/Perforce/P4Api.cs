// Stand-in for Perforce's .NET client API (namespace Perforce.P4): the types and members the
// program uses. They run their commands on the folder server in Server.cs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Perforce.P4
{
    #region Connection and commands
    /// <summary>
    /// A connection to the server; it can cancel a command running on it.
    /// </summary>
    public class Connection
    {
        private readonly ConcurrentDictionary<int, bool> _cancelled = new ConcurrentDictionary<int, bool>();

        internal Connection(Server server)
        {
            Server = server;
        }

        internal Server Server { get; private set; }

        /// <summary>
        /// Asks the command to stop; a running sync stops before its next file.
        /// </summary>
        public void CancelCommand(int commandId)
        {
            _cancelled[commandId] = true;
        }

        internal bool IsCancelled(int commandId)
        {
            return _cancelled.ContainsKey(commandId);
        }
    }

    public class Repository
    {
        private readonly Connection _connection;

        internal Repository(Connection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// "changes": the changes touching the files within their version ranges, newest first.
        /// </summary>
        public IList<Changelist> GetChangelists(ChangesCmdOptions options, FileSpec[] files)
        {
            return _connection.Server.Changes(files, options.Flags.HasFlag(ChangesCmdFlags.FullDescription), options.MaxItems, options.Status == ChangeListStatus.Submitted);
        }
    }

    /// <summary>
    /// A command by name ("sync" or "edit") with its arguments, run on a connection.
    /// </summary>
    public class P4Command
    {
        private static int _lastId;
        private readonly Connection _connection;
        private readonly String _cmd;
        private readonly String[] _args;

        public P4Command(Connection connection, String cmd, bool tagged, String[] args)
        {
            _connection = connection;
            _cmd = cmd;
            _args = args;
            CommandId = Interlocked.Increment(ref _lastId);
        }

        public int CommandId { get; private set; }

        /// <summary>
        /// Throws P4Exception when cancelled or when the command is unknown.
        /// </summary>
        public P4CommandResult Run()
        {
            List<ServerMessage> messages = _connection.Server.Run(_cmd, _args, () => _connection.IsCancelled(CommandId));
            List<P4ClientError> errors = messages.Where(m => m.IsError).Select(m => new P4ClientError { ErrorMessage = m.Text }).ToList();
            return new P4CommandResult { Success = errors.Count == 0, ErrorList = errors };
        }
    }

    /// <summary>
    /// The outcome of a command: Success when it raised no error.
    /// </summary>
    public class P4CommandResult
    {
        public bool Success { get; internal set; }
        public IList<P4ClientError> ErrorList { get; internal set; }
    }

    public class P4ClientError
    {
        public String ErrorMessage { get; internal set; }
    }

    /// <summary>
    /// A command that could not run; NextError chains further errors.
    /// </summary>
    public class P4Exception : Exception
    {
        internal P4Exception(String message) : base(message)
        {
        }

        public P4Exception NextError { get; internal set; }
    }
    #endregion // Connection and commands

    #region Files and changes
    public class Changelist
    {
        public int Id { get; internal set; }
        public String Description { get; internal set; }
        public bool Pending { get; internal set; }
    }

    /// <summary>
    /// A depot or local path (its Path may be either), with an optional range of changes.
    /// </summary>
    public class FileSpec
    {
        public FileSpec(DepotPath depotPath, VersionRange version)
        {
            DepotPath = depotPath;
            Version = version;
        }

        public DepotPath DepotPath { get; private set; }
        public VersionRange Version { get; private set; }

        /// <summary>
        /// The workspace path, set by "where".
        /// </summary>
        public String LocalPath { get; internal set; }
    }

    public class DepotPath
    {
        public DepotPath(String path)
        {
            Path = path;
        }

        public String Path { get; private set; }
    }

    /// <summary>
    /// The changes from Lower to Upper, both included.
    /// </summary>
    public class VersionRange
    {
        public VersionRange(ChangelistIdVersion lower, ChangelistIdVersion upper)
        {
            Lower = lower;
            Upper = upper;
        }

        public ChangelistIdVersion Lower { get; private set; }
        public ChangelistIdVersion Upper { get; private set; }
    }

    public class ChangelistIdVersion
    {
        public ChangelistIdVersion(int changelistId)
        {
            ChangelistId = changelistId;
        }

        public int ChangelistId { get; private set; }
    }

    /// <summary>
    /// A depot file; Action is what it is opened for (None when not opened).
    /// </summary>
    public class FileMetaData
    {
        public DepotPath DepotPath { get; internal set; }
        public FileAction Action { get; internal set; }
    }

    public enum FileAction
    {
        None,
        Add,
        Edit,
        Delete,
    }
    #endregion // Files and changes

    #region Options
    [Flags]
    public enum ChangesCmdFlags
    {
        None = 0,
        FullDescription = 1,
    }

    public enum ChangeListStatus
    {
        None,
        Submitted,
    }

    /// <summary>
    /// "changes" options: FullDescription is -l, maxItems -m (0 or less: no limit), Submitted
    /// is -s submitted (None also lists pending changes). The client, user and last value are
    /// accepted and not used by the stand-in.
    /// </summary>
    public class ChangesCmdOptions
    {
        public ChangesCmdOptions(ChangesCmdFlags flags, String clientName, int maxItems, ChangeListStatus status, String user, int unused)
        {
            Flags = flags;
            MaxItems = maxItems;
            Status = status;
        }

        internal ChangesCmdFlags Flags { get; private set; }
        internal int MaxItems { get; private set; }
        internal ChangeListStatus Status { get; private set; }
    }

    public enum GetFileMetadataCmdFlags
    {
        None,
    }

    /// <summary>
    /// "fstat" options: maxItems is -m (0 or less: no limit); the other values are accepted and
    /// not used by the stand-in.
    /// </summary>
    public class GetFileMetaDataCmdOptions
    {
        public GetFileMetaDataCmdOptions(GetFileMetadataCmdFlags flags, String filter, String taggedFields, int maxItems, String unused1, String unused2, String unused3)
        {
            MaxItems = maxItems;
        }

        internal int MaxItems { get; private set; }
    }

    public enum ReconcileFilesCmdFlags
    {
        None,
    }

    public class ReconcileCmdOptions
    {
        public ReconcileCmdOptions(ReconcileFilesCmdFlags flags, int changelist)
        {
            Changelist = changelist;
        }

        internal int Changelist { get; private set; }
    }

    public enum DescribeChangelistCmdFlags
    {
        None,
    }

    /// <summary>
    /// "describe" options; the two numbers are accepted and not used by the stand-in.
    /// </summary>
    public class DescribeCmdOptions
    {
        public DescribeCmdOptions(DescribeChangelistCmdFlags flags, int unused1, int unused2)
        {
        }
    }
    #endregion // Options
}
