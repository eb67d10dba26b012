/*
 * Runs the built generator end to end and checks what it leaves behind. Each test makes a fresh
 * temporary folder and lays out input files there. It then starts the program's DLL through dotnet
 * with name and value argument pairs, and checks the exit code, the standard output and the files
 * on disk. NewTempFolder and Run keep no shared state, so the tests do not depend on one another's
 * order.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace SandcastleDoc_Generator.Tests
{
    public class ProgramTests
    {
        // The temporary folder's name holds a '-', as many paths do.
        private static string NewTempFolder()
        {
            // GetRandomFileName gives a new name on each call, so every test works in its own
            // folder.
            var dir = Path.Combine(Path.GetTempPath(), "sandcastle-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        // Runs the built program as a child process, since SetParameter calls Environment.Exit,
        // under a Turkish culture, where "i".ToUpper() is not "I".
        private static (int ExitCode, string Output) Run(params string[] args)
        {
            var startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            // .NET reads LC_ALL on Linux and macOS to choose the child's current culture.
            startInfo.Environment["LC_ALL"] = "tr_TR.UTF-8";
            // The DLL is looked for beside the test assembly; ArgumentList passes each argument as
            // one item, so a path with spaces stays whole.
            startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "SandcastleDoc_Generator.dll"));
            foreach (var arg in args)
            {
                startInfo.ArgumentList.Add(arg);
            }
            using (var process = Process.Start(startInfo))
            {
                // Reading all output before WaitForExit keeps the child from blocking on a full
                // output pipe.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        [Fact]
        public void CreateShfbprojListsEachDllThatHasItsXmlDoc()
        {
            var dir = NewTempFolder();
            var binRelease = Path.Combine(dir, "MyLib", "bin", "Release");
            Directory.CreateDirectory(binRelease);
            // MyLib.Core and MyLib.Util have both a .dll and a .xml and should be listed;
            // MyLib.NoDoc.dll has no .xml, and Other.* does not start with "MyLib", so neither
            // should appear. The files are empty, so only their names play a part.
            foreach (var file in new[] { "MyLib.Core.dll", "MyLib.Core.xml", "MyLib.Util.dll", "MyLib.Util.xml", "MyLib.NoDoc.dll", "Other.dll", "Other.xml" })
            {
                File.WriteAllText(Path.Combine(binRelease, file), "");
            }
            var template = Path.Combine(AppContext.BaseDirectory, "Template", "SandcastleTemplate.shfbproj");

            var args = new[] { "-CommandType", "CreateShfbproj", "-SourceProjectPath", dir, "-SandcastleTemplatePath", template, "-ConfigType", "Release", "-DllFolderName", "MyLib", "-DllStartWith", "MyLib" };
            var shfbproj = Path.Combine(dir, "SandcastleDoc.shfbproj");

            var result = Run(args);

            Assert.Equal(0, result.ExitCode);
            var written = File.ReadAllText(shfbproj);
            // Trimming drops indentation and any '\r', and ordinal sorting makes the check
            // independent of the order in which entries are written.
            var sources = written.Split('\n').Select(line => line.Trim()).Where(line => line.StartsWith("<DocumentationSource ")).OrderBy(line => line, StringComparer.Ordinal);
            Assert.Equal(new[]
            {
                @"<DocumentationSource sourceFile=""MyLib\bin\Release\MyLib.Core.dll"" />",
                @"<DocumentationSource sourceFile=""MyLib\bin\Release\MyLib.Core.xml"" />",
                @"<DocumentationSource sourceFile=""MyLib\bin\Release\MyLib.Util.dll"" />",
                @"<DocumentationSource sourceFile=""MyLib\bin\Release\MyLib.Util.xml"" />",
            }, sources);
            // The template's placeholder must be wholly replaced, not left beside the entries.
            Assert.DoesNotContain("{DocumentationSource}", written);

            // A project file that cannot be written is reported as a failure.
            File.Delete(shfbproj);
            // A directory at the project file's path keeps the file from being written there.
            Directory.CreateDirectory(shfbproj);
            result = Run(args);
            Assert.NotEqual(0, result.ExitCode);
            Assert.Contains("WriteShfbproj failed!!", result.Output);
        }

        [Fact]
        public void DeleteShfbprojRemovesTheProjectFile()
        {
            var dir = NewTempFolder();
            var shfbproj = Path.Combine(dir, "SandcastleDoc.shfbproj");
            File.WriteAllText(shfbproj, "<Project />");

            var result = Run("-CommandType", "DeleteShfbproj", "-SourceProjectPath", dir, "-ShfbprojPath", shfbproj);

            Assert.Equal(0, result.ExitCode);
            Assert.False(File.Exists(shfbproj));
        }

        [Fact]
        public void MissingParameterIsReportedAndNothingIsTouched()
        {
            var dir = NewTempFolder();
            var shfbproj = Path.Combine(dir, "SandcastleDoc.shfbproj");
            File.WriteAllText(shfbproj, "<Project />");
            var cases = new[]
            {
                (new[] { "-SourceProjectPath", dir }, "Lose commandType!!"),
                (new[] { "-CommandType", "CreateShfbproj", "-SourceProjectPath", dir, "-ConfigType", "Release", "-DllFolderName", "MyLib", "-DllStartWith", "MyLib" }, "Lose SandcastleTemplatePath!!"),
                (new[] { "-CommandType", "DeleteShfbproj", "-SourceProjectPath", dir }, "Lose ShfbprojPath!!"),
            };

            // Each case leaves out one required parameter: the command type, the template path for
            // CreateShfbproj, or the project path for DeleteShfbproj.
            foreach (var (args, message) in cases)
            {
                var result = Run(args);

                Assert.NotEqual(0, result.ExitCode);
                Assert.Contains(message, result.Output);
                // GetFiles returns full paths, so this holds only if the folder still has exactly
                // the one original file.
                Assert.Equal(new[] { shfbproj }, Directory.GetFiles(dir));
                Assert.Equal("<Project />", File.ReadAllText(shfbproj));
            }
        }
    }
}
