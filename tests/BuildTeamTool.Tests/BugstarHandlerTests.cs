/*
 * Checks that BugstarHandler.BugIsMarkedAsFixedWithCl returns a bug only when it is resolved and
 * lists the given changelist. The constructor seeds a fresh temp folder with three bug files and
 * points BUGSTAR_STORE at it. It then builds the service from the bugstar.xml beside the test
 * assembly. Dispose deletes the folder.
 */
using System;
using System.IO;

using BuildTeamTool;
using RSG.Base.Logging;
using RSG.Configuration;
using RSG.Configuration.Bugstar;
using RSG.Editor.Controls.Bugstar;
using RSG.Interop.Bugstar;
using Xunit;

namespace BuildTeamTool.Tests
{
    /// <summary>
    /// BugstarHandler over PersistedBugstarService, built from the shipped bugstar.xml as
    /// BuildTeamToolApp builds it, with BUGSTAR_STORE pointing at a seeded bug store.
    /// </summary>
    public class BugstarHandlerTests : IDisposable
    {
        private readonly String _store;
        private readonly BugstarHandler _handler;

        public BugstarHandlerTests()
        {
            // A GUID-named folder per instance keeps stores apart, since xUnit builds a new class
            // instance for each test.
            _store = Path.Combine(Path.GetTempPath(), "BugstarStore-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_store);
            // Each file is named by bug id and holds key = value lines. Bug 100 is RESOLVED and
            // lists 499 and 500, so it is the only seed that matches changelist 500.
            File.WriteAllText(Path.Combine(_store, "100.txt"), "Summary = Crash on load\nState = RESOLVED\nCategory = B\nChangelists = 499, 500\n");
            // The leading line starting with # sits among the fields, so the store reader must
            // cope with it.
            File.WriteAllText(Path.Combine(_store, "101.txt"), "# still being worked on\nSummary = Slow menu\nState = InProgress\nCategory = A\nChangelists = 500\n");
            File.WriteAllText(Path.Combine(_store, "102.txt"), "Summary = Wrong texture\nState = RESOLVED\nCategory = C\nChangelists = 501\n");
            // This variable is process-wide, and the assembly runs its tests without
            // parallelization, so no other test class changes it mid-test.
            Environment.SetEnvironmentVariable("BUGSTAR_STORE", _store);

            String settings = Path.Combine(Path.GetDirectoryName(typeof(BugstarHandlerTests).Assembly.Location), "bugstar.xml");
            IBugstarConfig config = ConfigFactory.CreateBugstarConfig(settings);
            IBugstarService service = new PersistedBugstarService(new BugstarConnection(config.RESTService, config.AttachmentService, config.AuthenticationService, config.CookieTimeout), config.ProjectId, config.UserDomain, Path.GetTempPath());
            _handler = new BugstarHandler(service, new FileLog("BugstarHandlerTests"));
        }

        public void Dispose()
        {
            // The recursive delete removes the seeded bug files together with the folder.
            Directory.Delete(_store, true);
        }

        [Fact]
        public void ResolvedBugListingTheChangelistComesBack()
        {
            Bug bug = _handler.BugIsMarkedAsFixedWithCl(100, 500);
            Assert.NotNull(bug);
            Assert.Equal(100u, bug.Id);
            Assert.Equal("Crash on load", bug.Summary);
            Assert.Equal(BugState.RESOLVED, bug.State);
            Assert.Equal(BugCategory.B, bug.Category);
        }

        [Theory]
        [InlineData(101, 500)] // not resolved
        [InlineData(102, 500)] // resolved, but by another changelist
        [InlineData(999, 500)] // not in the store
        public void OtherBugsGiveNull(int bugNum, int changelist)
        {
            // Bug 999 has no store file, so the handler must return null for it rather than throw.
            Assert.Null(_handler.BugIsMarkedAsFixedWithCl(bugNum, changelist));
        }
    }
}
