/*
 * Starts the external processes tests need, a socat-linked pseudo terminal pair and a loopback
 * pyftpdlib FTP server, and blocks each constructor until the process is usable, polling through
 * TestWait.Until, which throws TimeoutException after ten seconds. Both process wrappers kill
 * their process on Dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Privifen.V7000.Tests
{
    /// <summary>
    /// A pair of linked pseudo terminals made by socat, standing in for two serial ports joined by
    /// a cable.
    /// </summary>
    public sealed class SocatPair : IDisposable
    {
        private readonly Process process;

        public string PortA { get; }
        public string PortB { get; }

        public SocatPair()
        {
            // A GUID-named folder per instance keeps the link paths of concurrent pairs apart.
            string dir = Path.Combine(Path.GetTempPath(), "privifen-pty-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            PortA = Path.Combine(dir, "a");
            PortB = Path.Combine(dir, "b");
            process = Process.Start(new ProcessStartInfo("socat",
                $"pty,raw,echo=0,link={PortA} pty,raw,echo=0,link={PortB}") { UseShellExecute = false });
            // socat creates the links after it starts, so the pair is ready only once both paths
            // exist.
            TestWait.Until(() => File.Exists(PortA) && File.Exists(PortB), "socat did not create the pty pair");
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException when the process has already exited;
            // swallowing it still lets Dispose run.
            try { process.Kill(); process.WaitForExit(5000); } catch (InvalidOperationException) { }
            process.Dispose();
        }
    }

    /// <summary>
    /// A loopback FTP server (Debian's python3-pyftpdlib) serving a new temporary folder.
    /// </summary>
    public sealed class FtpServer : IDisposable
    {
        private readonly Process process;

        public string Root { get; }
        public int Port { get; }
        public const string User = "user";
        public const string Password = "secret";

        public FtpServer()
        {
            Root = Path.Combine(Path.GetTempPath(), "privifen-ftp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Port = FreeTcpPort();
            process = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                $"-m pyftpdlib -i 127.0.0.1 -p {Port} -w -d {Root} -u {User} -P {Password}")
                { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            // Draining the redirected streams keeps the child from blocking on full output pipes.
            process.BeginErrorReadLine();
            process.BeginOutputReadLine();
            TestWait.Until(() =>
            {
                // The server counts as started once a TCP connect succeeds; the probe connection
                // is closed at once.
                try { using (var c = new TcpClient("127.0.0.1", Port)) return true; }
                catch (SocketException) { return false; }
            }, "the FTP server did not start");
        }

        public void Dispose()
        {
            try { process.Kill(); process.WaitForExit(5000); } catch (InvalidOperationException) { }
            process.Dispose();
        }

        public static int FreeTcpPort()
        {
            // Binding port 0 makes the OS pick an unused port, which is read back and released.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// Bounded waits for something another thread does.
    /// </summary>
    public static class TestWait
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        public static void Until(Func<bool> condition, string message)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                // Checked only after a failed condition, so the condition always runs at least
                // once; at 20 ms sleeps that is about 500 polls.
                if (watch.Elapsed > Timeout)
                    throw new TimeoutException(message);
                Thread.Sleep(20);
            }
        }
    }
}
