using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SandcastleDoc_Generator.Tests
{
    public class ProgramTests
    {
        // The parser splits its arguments at every '-', so the temporary folder's name holds none.
        private static string NewTempFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        // Runs the built program as a child process, since SetParameter calls Environment.Exit.
        private static (int ExitCode, string Output) Run(params string[] args)
        {
            var startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "SandcastleDoc_Generator.dll"));
            foreach (var arg in args)
            {
                startInfo.ArgumentList.Add(arg);
            }
            using (var process = Process.Start(startInfo))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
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

            foreach (var (args, message) in cases)
            {
                var result = Run(args);

                Assert.NotEqual(0, result.ExitCode);
                Assert.Contains(message, result.Output);
                Assert.Equal(new[] { shfbproj }, Directory.GetFiles(dir));
                Assert.Equal("<Project />", File.ReadAllText(shfbproj));
            }
        }
    }
}
