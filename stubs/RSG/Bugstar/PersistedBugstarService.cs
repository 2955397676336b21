// Stand-in for the maker's RSG framework (RSG.Editor.Controls.Bugstar): the Bugstar service the
// application builds. The Bugstar server cannot be had, so bugs are read from a plain file store.
//
// The bug store
//   The store is a local folder: the RESTService setting of bugstar.xml, with environment
//   variables expanded (the shipped file says %BUGSTAR_STORE%). It holds one text file per bug,
//   named by the bug's id: 12345.txt. Each line is "Key = Value"; blank lines and lines starting
//   with # are skipped; keys are read without regard to case.
//     Summary      = Crash when loading the map      (text; may be left out)
//     State        = RESOLVED                        (Open, InProgress, RESOLVED or Closed)
//     Category     = A                               (A, B, C or D)
//     Changelists  = 1234, 5678                      (changelists separated by commas; may be left out)
//   A bug without a file, a missing store folder, or a file that breaks these rules raises
//   BugstarException.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using RSG.Interop.Bugstar;
using RSG.Interop.Bugstar.Organisation;

namespace RSG.Editor.Controls.Bugstar
{
    /// <summary>
    /// Looks bugs up in the file store named by the connection's RESTService.
    /// </summary>
    public class PersistedBugstarService : IBugstarService
    {
        #region Fields
        private readonly BugstarConnection _connection;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// The project, user domain and temp folder serve the real server's login and are not
        /// needed by the file store.
        /// </summary>
        public PersistedBugstarService(BugstarConnection connection, uint projectId, String userDomain, String tempFolder)
        {
            _connection = connection;
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Reads the bug's file from the store; the project dictionary is not needed.
        /// </summary>
        public Bug GetBugById(uint id, Dictionary<uint, Project> projects)
        {
            String store = Environment.ExpandEnvironmentVariables(_connection.RESTService ?? String.Empty);
            if (!Directory.Exists(store))
            {
                throw new BugstarException(String.Format("The bug store folder '{0}' does not exist.", store));
            }
            String file = Path.Combine(store, id.ToString(CultureInfo.InvariantCulture) + ".txt");
            if (!File.Exists(file))
            {
                throw new BugstarException(String.Format("Bug {0} is not in the store ({1}).", id, file));
            }

            String summary = String.Empty;
            BugState? state = null;
            BugCategory? category = null;
            List<int> changelists = new List<int>();
            foreach (String rawLine in File.ReadAllLines(file))
            {
                String line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                int equals = line.IndexOf('=');
                if (equals < 0)
                {
                    throw Malformed(file, line);
                }
                String key = line.Substring(0, equals).Trim().ToLowerInvariant();
                String value = line.Substring(equals + 1).Trim();
                switch (key)
                {
                    case "summary":
                        summary = value;
                        break;
                    case "state":
                        state = ParseEnum<BugState>(value, file, line);
                        break;
                    case "category":
                        category = ParseEnum<BugCategory>(value, file, line);
                        break;
                    case "changelists":
                        foreach (String part in value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            int changelist;
                            if (!int.TryParse(part.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out changelist))
                            {
                                throw Malformed(file, line);
                            }
                            changelists.Add(changelist);
                        }
                        break;
                    default:
                        throw Malformed(file, line);
                }
            }
            if (state == null || category == null)
            {
                throw new BugstarException(String.Format("{0} must give both State and Category.", file));
            }
            return new Bug(id, summary, state.Value, category.Value, changelists);
        }

        /// <summary>
        /// The member of the enum with this name, without regard to case.
        /// </summary>
        private static T ParseEnum<T>(String value, String file, String line) where T : struct
        {
            foreach (String name in Enum.GetNames(typeof(T)))
            {
                if (String.Equals(name, value, StringComparison.OrdinalIgnoreCase))
                {
                    return (T)Enum.Parse(typeof(T), name);
                }
            }
            throw Malformed(file, line);
        }

        private static BugstarException Malformed(String file, String line)
        {
            return new BugstarException(String.Format("{0}: cannot read the line '{1}'.", file, line));
        }
        #endregion // Methods
    }
}
