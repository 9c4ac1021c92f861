/*
 * Helpers for the tests: a port nobody is using, a unique temporary folder, and an update server
 * started over a generated package tree.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using StubServers;

namespace Security.Tests
{
    static class Fixtures
    {
        public static int FreePort()
        {
            // Port 0 makes the system pick an unused port. It is read back and released so the
            // caller can bind it.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static string TempDir()
        {
            // The "N" format gives 32 hex digits without dashes, so each call creates a new
            // folder.
            string dir = Path.Combine(Path.GetTempPath(), "sec-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>update server with application "G1", each version's package holding ver.txt</summary>
        public static UpdateServer StartUpdateServer(params string[] versions)
        {
            string folder = TempDir();
            Directory.CreateDirectory(Path.Combine(folder, "G1"));
            File.WriteAllLines(Path.Combine(folder, "G1", "info.txt"), new[] { "Demo", "Demo app", "ACME" });
            // Each version string becomes a folder name. For example, "1.2" gives
            // G1/1.2/package.zip holding ver.txt with the text "1.2", the layout UpdateServer
            // reads.
            foreach (string v in versions)
            {
                string dir = Path.Combine(folder, "G1", v);
                Directory.CreateDirectory(dir);
                // The writer is disposed before the archive, so the entry is flushed before the
                // zip is finished.
                using (ZipArchive zip = ZipFile.Open(Path.Combine(dir, "package.zip"), ZipArchiveMode.Create))
                using (StreamWriter w = new StreamWriter(zip.CreateEntry("ver.txt").Open()))
                {
                    w.Write(v);
                }
            }
            // The server is already running when it is returned; the caller stops it.
            UpdateServer server = new UpdateServer(folder, FreePort());
            server.Start();
            return server;
        }
    }
}
