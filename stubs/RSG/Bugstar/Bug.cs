// Stand-in for the maker's RSG framework (RSG.Interop.Bugstar): the connection settings, the
// service interface, the bug and its state and category, and the error a lookup raises.
using System;
using System.Collections.Generic;

using RSG.Interop.Bugstar.Organisation;

namespace RSG.Interop.Bugstar.Organisation
{
    /// <summary>
    /// A Bugstar project. The stand-in keeps nothing about it.
    /// </summary>
    public class Project
    {
    }
}

namespace RSG.Interop.Bugstar
{
    #region Enums
    /// <summary>
    /// The states a bug passes through, from being raised to being closed.
    /// </summary>
    public enum BugState
    {
        Open,
        InProgress,
        RESOLVED,
        Closed
    }

    /// <summary>
    /// A bug's class; the report heads each group with the name ("A CLASS").
    /// </summary>
    public enum BugCategory
    {
        A,
        B,
        C,
        D
    }
    #endregion // Enums

    /// <summary>
    /// Where the Bugstar services are and how long a login lasts.
    /// </summary>
    public class BugstarConnection
    {
        #region Properties
        /// <summary>
        /// Where the bugs are; for the stand-in, the bug store folder.
        /// </summary>
        public String RESTService { get; private set; }
        #endregion // Properties

        #region Constructors
        /// <summary>
        /// The attachment and login services and the login timeout serve the real server only.
        /// </summary>
        public BugstarConnection(String restService, String attachmentService, String authenticationService, int cookieTimeout)
        {
            RESTService = restService;
        }
        #endregion // Constructors
    }

    /// <summary>
    /// Looks bugs up in Bugstar.
    /// </summary>
    public interface IBugstarService
    {
        /// <summary>
        /// The bug with this id; raises BugstarException when Bugstar does not hold it.
        /// </summary>
        Bug GetBugById(uint id, Dictionary<uint, Project> projects);
    }

    /// <summary>
    /// One bug as Bugstar holds it.
    /// </summary>
    public class Bug
    {
        #region Properties
        public uint Id { get; private set; }
        public String Summary { get; private set; }
        public BugState State { get; private set; }
        public BugCategory Category { get; private set; }

        /// <summary>
        /// The Perforce changelists recorded against the bug.
        /// </summary>
        public List<int> P4Changelists { get; private set; }
        #endregion // Properties

        #region Constructors
        public Bug(uint id, String summary, BugState state, BugCategory category, List<int> p4Changelists)
        {
            Id = id;
            Summary = summary;
            State = state;
            Category = category;
            P4Changelists = p4Changelists;
        }
        #endregion // Constructors
    }

    /// <summary>
    /// A Bugstar request failed or asked for something Bugstar does not hold.
    /// </summary>
    public class BugstarException : Exception
    {
        public BugstarException(String message)
            : base(message)
        {
        }
    }
}
