/*
 * Runs the built Service.dll as a child dotnet process on a free local port and collects each line
 * it writes to standard output into Requests. It also exposes the folder where it stores what it
 * received. The constructor starts it. Stop kills it, and Start can bring it back on the same port
 * and folder. StandinHosts maps the app's two host names to that port, separated by a space.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// The service stand-in on a free port, started once for the tests that talk to it; the app
    /// reaches it through STANDIN_HOSTS.
    /// </summary>
    public sealed class ServiceStandIn : IDisposable
    {
        private Process process;

        /// <summary>The request lines the service printed ("GET /path 200").</summary>
        public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();

        /// <summary>
        /// Zero until Start picks a free port; afterwards kept for restarts.
        /// </summary>
        public int Port { get; private set; }
        public string ReceivedFolder { get; private set; }

        public string StandinHosts
        {
            // Both host names point to the same local port.
            get { return $"svc-v0.vrviewer.example=http://127.0.0.1:{Port} webassets-live.example=http://127.0.0.1:{Port}"; }
        }

        public ServiceStandIn()
        {
            Start();
        }

        public void Start()
        {
            // A restart keeps the first port and received folder, so StandinHosts strings already
            // handed out stay valid.
            if (Port == 0)
                Port = AppProcess.FreePort();
            ReceivedFolder = ReceivedFolder ?? Directory.CreateTempSubdirectory("service-received-").FullName;
            // AppContext.BaseDirectory is bin/<configuration>/<framework>/, so its parent's name
            // is the build configuration, which is reused to find the service's output.
            string configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            var start = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppProcess.RepoFolder, "stubs", "Service", "bin", configuration, "net10.0", "Service.dll"));
            start.ArgumentList.Add("--urls");
            start.ArgumentList.Add($"http://127.0.0.1:{Port}");
            start.ArgumentList.Add("--received");
            start.ArgumentList.Add(ReceivedFolder);
            process = Process.Start(start);
            // The handler is attached before BeginOutputReadLine, so no line is read before it can
            // be queued.
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) Requests.Enqueue(e.Data); };
            process.BeginOutputReadLine();

            // Polls up to 300 times, 100 ms apart (about 30 seconds), until a TCP connection
            // succeeds, meaning the service is listening.
            for (int i = 0; i < 300; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port))
                        return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException("service stand-in did not start");
        }

        /// <summary>The folders of what the service received for an action, e.g. "PostFeedback".</summary>
        public string[] Received(string action)
        {
            // Received folders end in "-" plus the action name; the order of the returned array is
            // not used.
            return Directory.GetDirectories(ReceivedFolder, "*-" + action);
        }

        public void Stop()
        {
            if (process != null && !process.HasExited)
            {
                // Kill(true) ends the whole process tree, and WaitForExit returns only after the
                // process has ended.
                process.Kill(true);
                process.WaitForExit();
            }
        }

        /// <summary>
        /// xUnit disposes the class fixture after the last test of the class.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }
    }
}
