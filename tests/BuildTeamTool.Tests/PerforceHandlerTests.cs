/*
 * Drives PerforceHandler end to end against the folder-based server in a temp directory. The
 * constructor builds a server folder and a workspace folder. The server folder holds numbered
 * description files, a depot copy for each change, and a pending folder of .opened lists. It then
 * sets P4PORT, P4CLIENT and P4USER before creating PerforceService, which reads them when it is
 * built. Helpers read the opened lists and file write state back from disk for the assertions.
 * Dispose clears read-only flags so the recursive delete can succeed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BuildTeamTool;
using RSG.Base.Logging;
using RSG.Editor.Controls.Perforce;
using Xunit;

namespace BuildTeamTool.Tests
{
    /// <summary>
    /// PerforceHandler over PerforceService over the folder server, seeded in a temp folder:
    /// submitted changes 1-6 and pending change 7, which has game/gone.txt opened for delete.
    /// </summary>
    public class PerforceHandlerTests : IDisposable
    {
        private readonly String _root = Path.Combine(Path.GetTempPath(), "p4test-" + Guid.NewGuid().ToString("N"));
        private readonly String _server;
        private readonly String _ws;
        private readonly PerforceHandler _handler;

        public PerforceHandlerTests()
        {
            _server = Path.Combine(_root, "server");
            _ws = Path.Combine(_root, "ws");
            // Submit writes N.txt as the description and N/depot/<path> for each file, so every
            // file's text names the change it came from.
            Submit(1, "First\nwith details", "game/a.txt", "game/gone.txt");
            Submit(2, "Second", "game/a.txt");
            Submit(3, "Third\nline two", "game/sub/c.txt");
            Submit(4, "Tools only", "tools/t.txt");
            Submit(5, "Fifth", "game/a.txt");
            Submit(6, "Sixth", "game/a.txt");
            Directory.CreateDirectory(Path.Combine(_server, "pending"));
            File.WriteAllText(Path.Combine(_server, "pending", "7.txt"), "Deletes");
            // The pending list holds one line per file in the form "action //depot/path".
            File.WriteAllText(Path.Combine(_server, "pending", "7.opened"), "delete //depot/game/gone.txt\n");
            Directory.CreateDirectory(Path.Combine(_ws, "game"));
            File.WriteAllText(Path.Combine(_ws, "game", "a.txt"), "synced");
            // a.txt stays read-only, like a synced file that is not opened, so checkout has to
            // make it writable.
            File.SetAttributes(Path.Combine(_ws, "game", "a.txt"), FileAttributes.ReadOnly);

            Environment.SetEnvironmentVariable("P4PORT", _server);
            Environment.SetEnvironmentVariable("P4CLIENT", _ws);
            Environment.SetEnvironmentVariable("P4USER", "tester");
            FileLog log = new FileLog("PerforceHandlerTests");
            // The PerforceService constructor creates its Server, so the three variables must
            // already be set before this line.
            _handler = new PerforceHandler(new PerforceService(log, "BuildTeamToolApp.cs", null, TimeSpan.MaxValue), log);
        }

        public void Dispose()
        {
            // Directory.Delete fails on read-only files on Windows, so every attribute is reset
            // first.
            foreach (String file in Directory.GetFiles(_root, "*", SearchOption.AllDirectories))
            {
                File.SetAttributes(file, FileAttributes.Normal);
            }
            Directory.Delete(_root, true);
        }

        private void Submit(int change, String description, params String[] files)
        {
            Directory.CreateDirectory(_server);
            File.WriteAllText(Path.Combine(_server, change + ".txt"), description);
            foreach (String file in files)
            {
                String path = Path.Combine(_server, change.ToString(), "depot", file);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, file + " in " + change);
            }
        }

        /// <summary>
        /// Returns an empty list when the change has no .opened file, so an assertion can show that
        /// nothing was opened.
        /// </summary>
        private List<String> Opened(int change)
        {
            String file = Path.Combine(_server, "pending", change + ".opened");
            return File.Exists(file) ? File.ReadAllLines(file).ToList() : new List<String>();
        }

        /// <summary>
        /// A missing file counts as not writable.
        /// </summary>
        private bool Writable(String file)
        {
            return File.Exists(file) && !File.GetAttributes(file).HasFlag(FileAttributes.ReadOnly);
        }

        [Fact]
        public void Checkout_OpensFilesForEditInNewChange_AndReopensDeletedFileForEdit()
        {
            int change = _handler.CreateChangelist("Build Update");
            _handler.CheckoutFiles(new List<String> { Path.Combine(_ws, "game", "a.txt"), Path.Combine(_ws, "game", "gone.txt") }, change);

            // Changes 1 to 7 already exist, so the new pending change gets number 8.
            Assert.Equal(8, change);
            Assert.Equal(new[] { "edit //depot/game/a.txt" }, Opened(8));
            Assert.True(Writable(Path.Combine(_ws, "game", "a.txt")));
            // gone.txt is already open in change 7. The handler reopens it for edit there, rather
            // than moving it to change 8, and restores its change-1 content into the workspace.
            Assert.Equal(new[] { "edit //depot/game/gone.txt" }, Opened(7));
            Assert.True(Writable(Path.Combine(_ws, "game", "gone.txt")));
            Assert.Equal("game/gone.txt in 1", File.ReadAllText(Path.Combine(_ws, "game", "gone.txt")));
        }

        [Fact]
        public void GetChangelistsBetween_NewestFirstAfterOldUpToNewTouchingLocation()
        {
            // The range is 2 to 5. Change 2 touches game/ but is left out, so the lower bound is
            // exclusive. Change 4 touches only tools/, so only 3 and 5 remain, listed newest
            // first.
            List<KeyValuePair<int, String>> changes = _handler.GetChangelistsBetween(_ws + "\\game\\...", 2, 5);

            Assert.Equal(new[] { 5, 3 }, changes.Select(c => c.Key));
            // Multi-line descriptions come back whole.
            Assert.Equal("Third\nline two", changes[1].Value);
        }

        [Theory]
        [InlineData("ws/tools/t.txt", true)]
        [InlineData("//depot/missing/...", false)]
        public void DoesLocationExist(String location, bool expected)
        {
            // Depot paths pass through unchanged; other paths resolve under the temp root.
            // ws/tools/t.txt has no workspace file and exists only in change 4's depot copy.
            String path = location.StartsWith("//") ? location : Path.Combine(_root, location);

            Assert.Equal(expected, _handler.DoesLocationExist(path));
        }

        [Fact]
        public void GetChangelistDescription_FullTextOfSubmittedAndPendingChange()
        {
            Assert.Equal("First\nwith details", _handler.GetChangelistDescription(1));
            // Change 7 exists only as a pending file, so the lookup must also search pending
            // changes.
            Assert.Equal("Deletes", _handler.GetChangelistDescription(7));
        }
    }
}
