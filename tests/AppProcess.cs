using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs the app through host/ in its own process (the app's managers are singletons), feeding
    /// it typed commands; Screens[0] is the screen after start, Screens[i] the one after command i.
    /// </summary>
    public class AppProcess
    {
        public const string Master = "ContentLayer/View_MasterView";
        public const string Content = Master + "/ChildViewContainer/";
        /// <summary>
        /// Fixed command sequences for Steps. This one ticks the GDPR accept box, presses OK, then
        /// waits 2.
        /// </summary>
        public static readonly string[] AcceptTerms = { "click PopupLayer/View_GDPRInfo chkAccept_Selected", "click PopupLayer/View_GDPRInfo btnOk_Clicked", "wait 2" };
        public static readonly string[] OpenSystemMenu = { "click " + Master + " btnAppSystemMenu_Clicked", "click " + Master + " btnAppSystemMenu_Clicked" };

        public string Output { get; private set; }
        public List<string> Screens { get; private set; }

        public static string NewDataFolder()
        {
            // Each call makes a new, uniquely named temporary folder whose name starts with
            // "app-data-".
            return Directory.CreateTempSubdirectory("app-data-").FullName;
        }

        public static string[] Steps(params object[] parts)
        {
            // Each argument is either one command string or a string array, and arrays are
            // flattened in place. For example, Steps(AcceptTerms, "wait 1") gives the three
            // AcceptTerms commands followed by "wait 1". An argument of any other type fails the
            // string cast with InvalidCastException.
            return parts.SelectMany(p => p as string[] ?? new[] { (string)p }).ToArray();
        }

        public static AppProcess Run(string dataFolder, string standinHosts, params string[] commands)
        {
            return RunWithLink(dataFolder, standinHosts, null, commands);
        }

        public static AppProcess RunWithLink(string dataFolder, string standinHosts, string deepLink, params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
            start.ArgumentList.Add("--data");
            start.ArgumentList.Add(dataFolder);
            if (deepLink != null)
            {
                start.ArgumentList.Add("--deeplink");
                start.ArgumentList.Add(deepLink);
            }
            // A null host list becomes an empty variable. STANDIN_OFFLINE is forced to "0", so the
            // host starts online even if the test runner's own environment sets it to "1".
            start.Environment["STANDIN_HOSTS"] = standinHosts ?? string.Empty;
            start.Environment["STANDIN_OFFLINE"] = "0";

            using (Process process = Process.Start(start))
            {
                // Both output streams start draining before any input is written, so the child
                // cannot stall on a full output pipe while the test is still writing commands.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEndAsync();
                // Closing standard input after the trailing "quit" tells the host there are no
                // more commands.
                process.StandardInput.Write(string.Join("\n", commands) + "\nquit\n");
                process.StandardInput.Close();
                // The wait is 120000 ms (two minutes). On timeout the whole process tree is
                // killed, and the exception carries the standard output read so far.
                if (!process.WaitForExit(120000))
                {
                    process.Kill(true);
                    throw new TimeoutException("host did not end:\n" + output.Result);
                }
                var run = new AppProcess { Output = output.Result + error.Result };
                // Text before the first marker is dropped, and each chunk is cut at the first "\n>
                // " prompt. So "x---- screen ----A\n> click y---- screen ----B" gives ["A", "B"].
                // Standard error is appended after standard output, so it ends up in the last
                // chunk.
                run.Screens = run.Output.Split("---- screen ----").Skip(1).Select(chunk => chunk.Split("\n> ")[0]).ToList();
                return run;
            }
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose a free loopback port. The listener is stopped again,
            // so the port is released before it is returned.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string RepoFolder
        {
            get
            {
                string folder = AppContext.BaseDirectory;
                // Walks up from the output folder until one holds GALVEFEN.slnx. TrimEnd drops the
                // trailing separator so that GetDirectoryName yields the parent rather than the
                // same folder. If no folder up to the root holds the file, GetDirectoryName gives
                // null and Path.Combine throws.
                while (!File.Exists(Path.Combine(folder, "GALVEFEN.slnx")))
                    folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
                return folder;
            }
        }
    }
}
