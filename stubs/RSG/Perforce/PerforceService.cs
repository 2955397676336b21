// Stand-in for the maker's RSG framework (RSG.Editor.Controls.Perforce): the Perforce service the
// application builds. It runs each operation on the folder server of the Perforce stand-in
// (stubs/Perforce/Server.cs), named by P4PORT, P4CLIENT and P4USER when the service is created.
using System;
using System.Collections.Generic;
using System.Linq;
using Perforce.P4;
using RSG.Base.Logging;
using RSG.Interop.Perforce;

namespace RSG.Editor.Controls.Perforce
{
    /// <summary>
    /// The Perforce service over the folder server; error messages go to the log.
    /// </summary>
    public class PerforceService : IPerforceService2
    {
        #region Fields
        private readonly ILog _log;
        private readonly String _context;
        private readonly Server _server;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// The tools root and the timeout serve the real server's setup and are not needed by
        /// the folder server.
        /// </summary>
        public PerforceService(ILog log, String context, String toolsRoot, TimeSpan timeout)
        {
            _log = log;
            _context = context;
            _server = new Server();
            _log.MessageCtx(_context, "Perforce server folder {0}, workspace {1}, user {2}", _server.Root, _server.Client, _server.User);
        }
        #endregion // Constructors

        #region Methods
        public PerforceConnection CreateConnection()
        {
            return new PerforceConnection(new P4(_server));
        }

        public FileSpec[] GetFileSpecs(String[] paths)
        {
            return paths.Select(p => new FileSpec(new DepotPath(p), null)).ToArray();
        }

        /// <summary>
        /// Each file's depot and local path; a path outside the workspace gives only a message.
        /// </summary>
        public PerforceResult Where(FileSpec[] files)
        {
            List<FileSpec> mapped = new List<FileSpec>();
            List<ServerMessage> messages = new List<ServerMessage>();
            foreach (FileSpec file in files)
            {
                String depot = _server.ToDepot(file.DepotPath.Path);
                String local = depot == null ? null : _server.ToLocal(depot);
                if (local == null)
                {
                    messages.Add(new ServerMessage { Text = file.DepotPath.Path + " - file(s) not in client view." });
                    continue;
                }
                mapped.Add(new FileSpec(new DepotPath(depot), null) { LocalPath = local });
            }
            PerforceResult result = ToResult<object>(messages, null);
            result.Files = mapped.ToArray();
            return result;
        }

        public PerforceResult Edit(int changelist, FileSpec[] files)
        {
            return ToResult<object>(_server.Edit(changelist, Paths(files)), null);
        }

        public PerforceResult Reconcile(ReconcileCmdOptions options, FileSpec[] files)
        {
            return ToResult<object>(_server.Reconcile(options.Changelist, Paths(files)), null);
        }

        public FileMetaData[] Fstat(String[] paths)
        {
            return _server.Fstat(paths, 0).ToArray();
        }

        public IList<FileMetaData> Fstat(GetFileMetaDataCmdOptions options, String[] paths)
        {
            return _server.Fstat(paths, options.MaxItems);
        }

        public PerforceResult<int> CreatePendingChangelist(String description)
        {
            return ToResult(new List<ServerMessage>(), _server.CreateChange(description));
        }

        /// <summary>
        /// The listed changes, pending or submitted; one that does not exist is left out.
        /// </summary>
        public PerforceResult<IList<Changelist>> Describe(DescribeCmdOptions options, List<int> changelists)
        {
            IList<Changelist> found = changelists.Select(_server.FindChange).Where(c => c != null).ToList();
            return ToResult(new List<ServerMessage>(), found);
        }

        /// <summary>
        /// A pending or submitted change; P4Exception when there is none with that number.
        /// </summary>
        public Changelist GetChangelist(int changelist)
        {
            return _server.GetChange(changelist, true);
        }

        /// <summary>
        /// Nothing to release: every command opens and closes its own files.
        /// </summary>
        public void Dispose()
        {
        }

        private static String[] Paths(FileSpec[] files)
        {
            return files.Select(f => f.DepotPath.Path).ToArray();
        }

        private PerforceResult<T> ToResult<T>(List<ServerMessage> messages, T value)
        {
            foreach (ServerMessage error in messages.Where(m => m.IsError))
            {
                _log.ErrorCtx(_context, "{0}", error.Text);
            }
            return new PerforceResult<T>
            {
                Success = !messages.Any(m => m.IsError),
                Messages = messages.Select(m => new PerforceMessage { ErrorCode = m.Code, Message = m.Text }).ToList(),
                Result = value,
            };
        }
        #endregion // Methods
    }
}
