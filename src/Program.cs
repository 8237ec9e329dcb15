/*
 * Acts as a console front end that turns a "/build projectfile" command line into a hidden run of
 * CodeFort.exe from this program's own folder, passing "/consolecall /build" and the full project
 * path. Main checks arguments, and falls back to the usage text for help, a missing /build or a
 * project file that doesn't exist. BuildProject streams the child's standard output line by line
 * into WriteStatus. WriteStatus uses two static flags to redraw each status over the one before,
 * so progress appears on a single console line.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using CodeFort;

namespace CodeFort.Console
{
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // Check for calls to /? or -?
            if (args.Any(a => a == "/?" || a == "-?"))
            {
                ShowUsage();
                return;
            }

            // Resolved from the executing assembly rather than the working directory, so
            // CodeFort.exe is looked for beside this executable wherever it is started from.
            programDir = Path.GetDirectoryName(Path.GetFullPath(Assembly.GetExecutingAssembly().Location));
            mainAppPath = Path.Combine(programDir, "CodeFort.exe");

            // Check for specific args
            bool build = args.Any(a => a == "/build");

            // Check for project-file
            var nonSwitchArgs = args.Where(a => !a.StartsWith("/") && !a.StartsWith("-"));
            // Only the first argument not starting with "/" or "-" counts as the project file; any
            // later ones are ignored.
            string projectFile = nonSwitchArgs.FirstOrDefault();
            string projectPath = null;
            // A path that doesn't exist leaves projectPath null, so /build then prints the
            // argument as typed (empty if none was given) along with the usage text.
            if (projectFile != null && File.Exists(Path.GetFullPath(projectFile)))
            {
                projectPath = Path.GetFullPath(projectFile);
            }



            // Decide what to do
            if (build)
            {
                if (projectPath == null)
                {
                    System.Console.WriteLine("Couldn't find project file: " + projectFile);
                    System.Console.WriteLine();
                    ShowUsage();
                    return;
                }

                BuildProject(projectPath);
            }
            else
            {
                ShowUsage();
            }

        }

        /// <summary>
        /// Shared by every WriteStatus call: the first status never overwrites anything, and a
        /// failed cursor move turns off redrawing for the rest of the run.
        /// </summary>
        static bool isFirstStatusLine = true;
        static bool cannotRepositionCursor = false;

        static void BuildProject(string projectPath)
        {
            System.Console.WriteLine("CodeFort Console v" + Assembly.GetExecutingAssembly().GetName().Version.ToString(3) + "\n");
            WriteStatus("Loading CodeFort...");
            
            // Start CodeFort as an external process
            ProcessStartInfo startInfo = new ProcessStartInfo(mainAppPath, "/consolecall /build \"" + projectPath + "\"");
            startInfo.RedirectStandardOutput = true;
            // Redirecting standard output needs UseShellExecute to be false.
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;

            var codeFortProcess = Process.Start(startInfo);
            
            var output = codeFortProcess.StandardOutput;
            string line;

            // The loop ends when the child closes its output; WaitForExit then waits for the
            // process itself to finish.
            while (!output.EndOfStream)
            {
                if ((line = output.ReadLine()) == null)
                {
                    break;
                }
                WriteStatus(line);
            }
            codeFortProcess.WaitForExit();

        }

        static void WriteStatus(string status)
        {
            // if not first line, remove last line and then output a new one. Unless cannotRepositionCursor
            if (!isFirstStatusLine && !cannotRepositionCursor)
            {
                try
                {
                    // Moves up onto the previous status and blanks it with WindowWidth-1 spaces,
                    // so "Compiling" replaces "Loading CodeFort..." in place; if output is
                    // redirected these calls throw, and from then on lines just append.
                    System.Console.CursorTop--;
                    System.Console.Write(new string(' ', System.Console.WindowWidth - 1));
                    System.Console.CursorLeft = 0;
                }
                catch
                {
                    cannotRepositionCursor = true;
                }
            }

            isFirstStatusLine = false;
            System.Console.WriteLine(status);
        }
        
        static void ShowUsage()
        {
            // Version.ToString(3) prints only major, minor and build, for example 1.2.3.
            System.Console.WriteLine(
@"CodeFort Console " + Assembly.GetExecutingAssembly().GetName().Version.ToString(3) + @"

Usage: 
codefort.console.exe /build projectfile

/?:
    This help screen

projectfile:
    The path of your "".codefort""-project file to build.

/build:
    Specifies that the project should be built. At this moment, no other options are provided, so this is a required parameter.


Please contact us at support@vendor.example if you have any questions.
");
        }

        static string programDir;
        static string mainAppPath;
    }
}
