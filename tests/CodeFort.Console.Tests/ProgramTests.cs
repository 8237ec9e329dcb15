/*
 * Tests the console by starting it as a separate dotnet process from the test output folder and
 * checking what it prints. Run gathers standard output, waits for exit and turns "\r\n" into "\n",
 * so expected strings use "\n" only. Help, or a project without /build, should print usage; a
 * missing project file prints an error before usage; building a temporary file prints progress
 * lines.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace CodeFort.Console.Tests
{
    public class ProgramTests
    {
        // Runs the built console as its users do, from this test's output folder, and returns what it prints.
        static string Run(params string[] args)
        {
            var startInfo = new ProcessStartInfo("dotnet");
            // ArgumentList passes each value as its own argument, so no manual quoting is needed.
            startInfo.ArgumentList.Add("CodeFort.Console.dll");
            foreach (var arg in args)
            {
                startInfo.ArgumentList.Add(arg);
            }
            // The relative dll name and project file names resolve against this folder.
            startInfo.WorkingDirectory = AppContext.BaseDirectory;
            startInfo.RedirectStandardOutput = true;
            startInfo.UseShellExecute = false;

            using var process = Process.Start(startInfo);
            // Reading all output before WaitForExit keeps the child from blocking on a full output
            // pipe.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output.Replace("\r\n", "\n");
        }

        const string UsageStart = "CodeFort Console 1.0.0\n\nUsage: \ncodefort.console.exe /build projectfile\n";

        [Theory]
        [InlineData("/?")]
        [InlineData("Sample.codefort")]
        public void PrintsUsageForHelpOrWithoutBuild(string arg)
        {
            string output = Run(arg);

            Assert.StartsWith(UsageStart, output);
            Assert.Contains("/build:\n    Specifies that the project should be built.", output);
        }

        [Fact]
        public void MissingProjectFileIsReportedBeforeUsage()
        {
            string output = Run("/build", "nothere.codefort");

            Assert.StartsWith("Couldn't find project file: nothere.codefort\n\n" + UsageStart, output);
        }

        [Fact]
        public void BuildShowsEachStatusLineOfTheMainApplication()
        {
            // The "N" format gives 32 hex digits without dashes, so each run gets its own file
            // name.
            string projectFile = "Test" + Guid.NewGuid().ToString("N") + ".codefort";
            // Two newline-ended lines give the "2 lines" count expected below.
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, projectFile), "one\ntwo\n");
            try
            {
                string output = Run("/build", projectFile);

                Assert.Equal(
                    "CodeFort Console v1.0.0\n\n" +
                    "Loading CodeFort...\n" +
                    "Opening project " + projectFile + "\n" +
                    "Reading " + projectFile + ": 2 lines\n" +
                    "Finished " + projectFile + "\n",
                    output);
            }
            finally
            {
                // Runs even when an assertion fails, so no test file is left behind.
                File.Delete(Path.Combine(AppContext.BaseDirectory, projectFile));
            }
        }
    }
}
