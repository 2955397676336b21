/*
 * Tests ButtonOperators.GetBuildItems and FileOperators.RunBatfile. The first test calls
 * ProgramStart.Run so the shipped settings and environment roots are in place before items are
 * built. The second writes a shell script to a temp folder, runs it, and polls for the file it
 * writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BuildTeamTool;
using Xunit;

namespace BuildTeamTool.Tests
{
    public class CompilerTests
    {
        [Fact]
        public void GetBuildItemsGivesEachKindInColumnOrderWithWeightsEnvironmentAndProjects()
        {
            ProgramStart.Run();
            List<ICompilingObject> items = new ButtonOperators().GetBuildItems(
                new List<string> { "Game Debug", "Game Debug", "Missing" },
                new List<string> { "Scripts" },
                new List<string> { "Copy Game", "Shaders" });

            // Duplicate and unknown names add nothing: two "Game Debug" entries and one "Missing"
            // give a single CompilerObject. The kinds come out in the order of the three argument
            // lists.
            Assert.Equal(new[] { typeof(CompilerObject), typeof(ScriptObject), typeof(ExecutionObject), typeof(ShaderObject) }, items.Select(i => i.GetType()));
            Assert.Equal(new[] { 2, 1, 3, 0 }, items.Select(i => i.objectweight));
            Assert.Equal("1", items[0].OverrideEnvironment["USE_DEBUG_LIBS"]);
            Assert.Empty(items[1].OverrideEnvironment);
            // Project paths are built from the roots that ProgramStart.Run sets, such as
            // RS_CODEBRANCH = Root\code, joined with backslashes.
            Assert.Equal(ProgramStart.Root + @"\code\game\game.sln", ((CompilerObject)items[0]).Project);
            Assert.Equal(ProgramStart.Root + @"\rage\shaders\build_shaders.bat", ((ShaderObject)items[3]).Project);
            Assert.StartsWith("xcopy /y " + ProgramStart.Root + @"\code", ((ExecutionObject)items[2]).Command);
        }

        [Fact]
        public void RunBatfileStartsTheToolWithItsArgumentsFromItsFolder()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "btt-tool-" + Guid.NewGuid().ToString("N"))).FullName;
            string tool = Path.Combine(folder, "tool.sh");
            string result = Path.Combine(folder, "result.txt");
            // The script records its working folder and arguments in result.tmp and then renames
            // it, so the polling loop never reads a half-written result.txt.
            File.WriteAllText(tool, "#!/bin/sh\necho \"$(pwd) $@\" > result.tmp && mv result.tmp result.txt\n");
            // File.SetUnixFileMode throws on Windows, so this test needs a Unix host.
            File.SetUnixFileMode(tool, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

            new FileOperators().RunBatfile(tool, new List<string> { "-branch", "dev" });

            // The result file may not exist yet when RunBatfile returns, so the test waits up to
            // 100 tries of 50 ms, about 5 s.
            for (int i = 0; i < 100 && !File.Exists(result); i++)
            {
                Thread.Sleep(50);
            }
            // The folder appears as pwd, which shows the tool was started with its own folder as
            // its working directory.
            Assert.Equal(folder + " -branch dev", File.ReadAllText(result).Trim());
        }
    }
}
