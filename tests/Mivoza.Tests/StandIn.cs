using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using MeldaRix.Libraries.RemoteStorage;
using MeldaRix.Services;
using Xunit;

namespace Mivoza.Tests
{
    /// <summary>
    /// Starts the built stand-in of stubs/MeldaRixServer for the test run, or reuses one that is
    /// already listening, and has this machine's Mono trust its certificate, which the program checks.
    /// </summary>
    public class StandIn : IDisposable
    {
        public const string Host = "acme.vendor.example";
        private readonly Process server;
        private static readonly List<WasabiWrapper> signedIn = new List<WasabiWrapper>();

        public static string Root
        {
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                // Walks up from the test's base directory to the folder holding mivoza.sln. With
                // no such folder above, dir becomes null and the loop throws a
                // NullReferenceException.
                while (!File.Exists(Path.Combine(dir.FullName, "mivoza.sln")))
                    dir = dir.Parent;
                return dir.FullName;
            }
        }

        public StandIn()
        {
            LicentiousSsl.ImplementNewPolicy();
            // Newest write time first, so the latest build wins over older outputs from other
            // configurations. With no dll at all, First throws.
            var dll = new DirectoryInfo(Path.Combine(Root, "stubs", "MeldaRixServer", "bin"))
                .GetFiles("MeldaRixServer.dll", SearchOption.AllDirectories)
                .OrderByDescending(f => f.LastWriteTimeUtc).First();
            if (!Listening())
            {
                server = Start("dotnet", "\"" + dll.FullName + "\"", dll.DirectoryName);
                // At most 120 polls, 500 ms apart: about 60 seconds before the assertion fails.
                for (var i = 0; i < 120 && !Listening(); i++)
                    Thread.Sleep(500);
                Assert.True(Listening(), "the stand-in did not start on " + Host + ":443");
            }
            using (var trust = Start("cert-sync", "--user stand-in.crt", dll.DirectoryName))
                trust.WaitForExit();
        }

        private static Process Start(string program, string arguments, string directory)
        {
            var process = Process.Start(new ProcessStartInfo(program, arguments)
            {
                WorkingDirectory = directory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // Both redirected streams are read asynchronously, so the child is not blocked on a
            // full output pipe.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        private static bool Listening()
        {
            try
            {
                // Only the connect matters. The connection is closed at once, and a refused or
                // unresolved host shows up as a SocketException.
                using (var client = new TcpClient(Host, 443))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public static WasabiWrapper SignIn(string email = "alice@acme.example", string password = "alice-pw")
        {
            var ww = new WasabiWrapper("mivoza.1025", ParameterHash.Generate("YOUR_PARAMETER_HASH_KEY", new[] { email, password }),
                email, password, "acme", 60000, "vendor.example", "");
            Assert.True(ww.Success, ww.ErrorCode + " " + ww.ErrorMessage);
            // Guards the shared list against SignIn calls from several threads.
            lock (signedIn)
                signedIn.Add(ww);
            return ww;
        }

        /// <summary>
        /// Logs the wrappers out while the stand-in still runs; under Mono their finalizers would
        /// otherwise try it during the runtime's shutdown.
        /// </summary>
        public void Dispose()
        {
            foreach (var ww in signedIn)
                ww.Dispose();
            // The process is null when an already listening server was reused, so that server is
            // left running.
            if (server != null && !server.HasExited)
                server.Kill();
        }
    }

    [CollectionDefinition("stand-in")]
    public class StandInCollection : ICollectionFixture<StandIn>
    {
    }
}
