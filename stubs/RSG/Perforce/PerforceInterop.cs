// Stand-in for the maker's RSG framework (RSG.Interop.Perforce): the Perforce service interface
// the program talks to, its results, and the connection it hands out. They work on the folder
// server of the Perforce stand-in (stubs/Perforce).
using System;
using System.Collections.Generic;
using Perforce.P4;

namespace RSG.Interop.Perforce
{
    #region Service
    /// <summary>
    /// The Perforce operations the program uses.
    /// </summary>
    public interface IPerforceService2 : IDisposable
    {
        PerforceConnection CreateConnection();
        FileSpec[] GetFileSpecs(String[] paths);
        PerforceResult Where(FileSpec[] files);
        PerforceResult Edit(int changelist, FileSpec[] files);
        PerforceResult Reconcile(ReconcileCmdOptions options, FileSpec[] files);
        FileMetaData[] Fstat(String[] paths);
        IList<FileMetaData> Fstat(GetFileMetaDataCmdOptions options, String[] paths);
        PerforceResult<int> CreatePendingChangelist(String description);
        PerforceResult<IList<Changelist>> Describe(DescribeCmdOptions options, List<int> changelists);
        Changelist GetChangelist(int changelist);
    }
    #endregion // Service

    #region Results
    /// <summary>
    /// One line of a command's output; ErrorCode identifies the kind of message.
    /// </summary>
    public class PerforceMessage
    {
        public int ErrorCode { get; internal set; }
        public String Message { get; internal set; }
    }

    /// <summary>
    /// The outcome of a command: Success when it raised no error, its messages, and for "where"
    /// the mapped files.
    /// </summary>
    public class PerforceResult
    {
        public bool Success { get; internal set; }
        public IList<PerforceMessage> Messages { get; internal set; }
        public FileSpec[] Files { get; internal set; }
    }

    /// <summary>
    /// A result that also carries a value.
    /// </summary>
    public class PerforceResult<T> : PerforceResult
    {
        public T Result { get; internal set; }
    }
    #endregion // Results

    #region Connection
    /// <summary>
    /// What PerforceService.CreateConnection hands out.
    /// </summary>
    public class PerforceConnection
    {
        internal PerforceConnection(P4 p4)
        {
            P4 = p4;
        }

        public P4 P4 { get; private set; }
    }

    /// <summary>
    /// A connection to the server with its repository.
    /// </summary>
    public class P4
    {
        internal P4(Server server)
        {
            Connection = new Connection(server);
            Repository = new Repository(Connection);
        }

        public Connection Connection { get; private set; }
        public Repository Repository { get; private set; }

        /// <summary>
        /// Runs a command by name ("sync" or "edit") on this connection.
        /// </summary>
        public P4CommandResult Run(String cmd, String[] args)
        {
            return new P4Command(Connection, cmd, true, args).Run();
        }
    }
    #endregion // Connection
}
