/*
 * Looks up a bug through the Bugstar service and returns it only if the bug is resolved and its
 * changelist list includes a given changelist. Otherwise, or if the lookup throws a
 * BugstarException, it returns null.
 */
using RSG.Base.Logging;
using RSG.Interop.Bugstar;

namespace BuildTeamTool
{
    public class BugstarHandler
    {
        private readonly IBugstarService _bugstar;
        private readonly ILog _log;
        private readonly string CONTEXT = "BugstarHandler";

        public BugstarHandler(IBugstarService bugstarInstance, ILog log)
        {
            _bugstar = bugstarInstance;
            _log = log;
        }

        /// <summary>
        /// The bug is returned only when both checks pass. For example, a resolved bug with
        /// P4Changelists [100, 205] is returned for changelist 205 and gives null for changelist
        /// 300. An unresolved bug gives null whatever changelists it lists.
        /// </summary>
        public Bug BugIsMarkedAsFixedWithCl(int bugNum, int changelist)
        {
            _log.MessageCtx(CONTEXT,$"Retrieving bug details for bug {bugNum}");
            try
            {
                Bug currentBug = GetBugDetails(bugNum);
                if (currentBug.State == BugState.RESOLVED)
                {
                    _log.MessageCtx(CONTEXT, $"{bugNum} is marked resolved");
                    if (currentBug.P4Changelists.IndexOf(changelist) >= 0)
                    {
                        return currentBug;
                    }
                }
            }
            catch (BugstarException ex)
            {
                _log.ErrorCtx(CONTEXT, $"Retrieving bug {bugNum} failed: {ex.Message}");
            }
            // A lookup failure is logged and also returns null, the same as unresolved.
            return null;
        }

        private Bug GetBugDetails(int bugNum)
        {
            // The int bug number is cast to uint for the service call, so this method does not
            // reject negative numbers.
            return _bugstar.GetBugById((uint)bugNum, null);
        }
    }
}
