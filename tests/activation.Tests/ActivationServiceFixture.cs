/*
 * Starts the stub ActivationService.exe under mono on a loopback port picked by FreePort, and
 * shares its URL and record file with the test classes that take it as a class fixture. The
 * constructor waits for the service's first output line, which it prints after its listener
 * starts, so tests can call the service at once. Dispose kills the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace activation.Tests
{
    // Runs the stub activation service of stubs/ on a free port of 127.0.0.1.
    public class ActivationServiceFixture : IDisposable
    {
        private readonly Process service;
        /// <summary>
        /// Each fixture gets a fresh temp folder, so Recorded starts empty, and the file exists
        /// only after the first registration.
        /// </summary>
        private readonly string recordFile = Path.Combine(NewFolder(), "registered.txt");

        public ActivationServiceFixture()
        {
            Url = "http://127.0.0.1:" + FreePort() + "/";
            service = Process.Start(new ProcessStartInfo("mono", "ActivationService.exe " + Url + " " + recordFile)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            });
            service.StandardOutput.ReadLine();
        }

        public string Url { get; private set; }

        public string[] Recorded()
        {
            return File.Exists(recordFile) ? File.ReadAllLines(recordFile) : new string[0];
        }

        public void Dispose()
        {
            service.Kill();
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        }
    }
}
