using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace AppServerBridge.Tests
{
    // Runs the built stand-in server (stubs/AppServer) with mono on a loopback port and keeps its lines.
    public class StandIn : IDisposable
    {
        private readonly Process process;
        private readonly List<string> lines = new List<string>();

        public StandIn() : this(FreePort())
        {
        }

        internal StandIn(string port)
        {
            Port = port;
            string configuration = typeof(StandIn).Assembly.GetCustomAttribute<AssemblyConfigurationAttribute>().Configuration;
            string exe = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "stubs", "AppServer", "bin", configuration, "net48", "AppServer.exe");
            process = new Process();
            process.StartInfo = new ProcessStartInfo("mono", "\"" + exe + "\" " + port) { RedirectStandardOutput = true, UseShellExecute = false };
            // Output lines arrive on another thread, hence the lock; the null Data that ends the
            // stream is skipped.
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            WaitFor("listening on");
        }

        public string Port { get; }

        public void WaitFor(string text)
        {
            // Polls every 50 ms for up to 30 s, 600 checks, and then throws. Lines are never
            // cleared, so an earlier line that matches ends the wait at once.
            for (int waited = 0; waited < 30000; waited += 50)
            {
                lock (lines)
                {
                    if (lines.Exists(line => line.Contains(text)))
                    {
                        return;
                    }
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException("The stand-in printed no line with: " + text);
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }

        private static string FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port.ToString();
        }
    }
}
