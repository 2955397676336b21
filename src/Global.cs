/*
 * Static properties hold the shared Perforce, Bugstar, logging, utility and settings objects that
 * the windows below reach through Global.
 */
namespace BuildTeamTool
{
    public static class Global
    {
        public static PerforceHandler _perforceHandler { get; set; }
        public static BugstarHandler _bugstarHandler { get; set; }
        public static RSG.Base.Logging.ILog _log { get; set; }
        public static Utilities _utilities { get; set; }
        public static ToolSettings _toolSettings { get; set; }
    }
}
