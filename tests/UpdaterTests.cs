/*
 * Unit tests for the updater's entry point, argument parsing, server listing, update check and
 * admin window. The server tests start the same local update server fixture, point the static
 * server address at it and stop it in a finally block. The listing test parses the server's XML
 * and compares its checksum and size with a real download. It also covers an unknown guid, a
 * failure status and a missing checksum.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using privolio;
using privolio.UpdateSystem;
using privolio.UpdateSystem.Forms;
using Xunit;

namespace Security.Tests
{
    public class UpdaterTests
    {
        [Fact]
        public void NoArgumentsExitsWithMinus3()
        {
            // With an empty argument array Main returns -3 and does not start a check.
            Assert.Equal(-3, Program.Main(new string[0]));
        }

        [Fact]
        public void UpdaterBesideTheProgramRunsWhateverTheWorkingFolder()
        {
            string dir = Fixtures.TempDir();
            // The program assembly is copied next to a shell script named supd.exe that writes its
            // arguments to args.txt beside itself.
            File.Copy(typeof(Program).Assembly.Location, Path.Combine(dir, "privolio.exe"));
            string updater = Path.Combine(dir, "supd.exe");
            File.WriteAllText(updater, "#!/bin/sh\nprintf '%s' \"$*\" > \"$(dirname \"$0\")/args.txt\"\n");
            Process.Start("chmod", "+x " + updater).WaitForExit();

            // The working folder is a different temp folder, so the -path argument can only match
            // dir if the program locates the updater by its own folder.
            Process program = Process.Start(new ProcessStartInfo("mono", Path.Combine(dir, "privolio.exe")) { WorkingDirectory = Fixtures.TempDir(), UseShellExecute = false });
            program.WaitForExit();
            Assert.Contains("-path=" + dir, File.ReadAllText(Path.Combine(dir, "args.txt")));
        }

        [Fact]
        public void ArgsParserReadsEveryArgumentAndFallsBackToUser()
        {
            ArgsParser ap = new ArgsParser();
            // One call sets all five settings, and Admin maps to UserRights.Admin.
            ap.ParseArgs(new[] { "-guid=G1", "-ver=1.0.0.0", "-path=/tmp/app/", "-process=demo", "-user=Admin" });
            Assert.Equal("G1", ap.Guid);
            Assert.Equal("1.0.0.0", ap.Version);
            Assert.Equal("/tmp/app/", ap.Path);
            Assert.Equal("demo", ap.ProcessName);
            Assert.Equal(ArgsParser.UserRights.Admin, ap.Rights);

            // A user value that is not recognised falls back to UserRights.User.
            ap.ParseArgs(new[] { "-user=Root" });
            Assert.Equal(ArgsParser.UserRights.User, ap.Rights);

            // an option without a value leaves its setting as it was
            ap.ParseArgs(new[] { "-ver", "-path=" });
            Assert.Equal("1.0.0.0", ap.Version);
            Assert.Equal("/tmp/app/", ap.Path);
        }

        [Fact]
        public void ServerListsNewerVersionsUpToLimitWithChecksums()
        {
            var server = Fixtures.StartUpdateServer("1.0.0.0", "1.1.0.0", "1.2.0.0", "1.3.0.0");
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(server.BaseAddress + "Updates/index.php?guid=G1&ver=1.0.0.0&limit=2");
                ApplicationSoftwareUpdate asu = new ApplicationSoftwareUpdate("G1");
                asu.GetApplicationUpdates(doc);

                Assert.Equal(ApplicationSoftwareUpdate.ApplicationSoftwareUpdateStatus.E_OK, asu.Status);
                Assert.Equal("Demo", asu.Name);
                Assert.Equal("ACME", asu.Company);
                Assert.Equal(new[] { "1.1.0.0", "1.2.0.0" }, asu.Packages.ConvertAll(p => p.Version.ToString()));
                Assert.Equal("G1/1.1.0.0/package.zip", asu.Packages[0].Path);

                string local = System.IO.Path.GetTempFileName();
                new System.Net.WebClient().DownloadFile(server.BaseAddress + "Updates/" + asu.Packages[0].Path, local);
                // The listed checksum must equal the MD5 that UpdateMenager computes for the
                // downloaded file, and the listed size must equal its length in bytes.
                Assert.Equal(asu.Packages[0].Checksum, new UpdateMenager().getFilesMD5Hash(local));
                Assert.Equal(asu.Packages[0].Size, (int)new System.IO.FileInfo(local).Length);

                XmlDocument unknown = new XmlDocument();
                unknown.Load(server.BaseAddress + "Updates/index.php?guid=XX&ver=1.0.0.0&limit=2");
                ApplicationSoftwareUpdate none = new ApplicationSoftwareUpdate("XX");
                none.GetApplicationUpdates(unknown);
                // An unknown guid gives E_NOTFOUND and leaves no update defined, without an
                // exception.
                Assert.Equal(ApplicationSoftwareUpdate.ApplicationSoftwareUpdateStatus.E_NOTFOUND, none.Status);
                Assert.False(none.UpdateDefined);

                XmlDocument failed = new XmlDocument();
                failed.LoadXml("<software-update><software-update-status>500</software-update-status></software-update>");
                // Status 500 is not returned as a status; it throws InvalidOperationException with
                // E_INTERNALERROR in its message.
                Assert.Contains("E_INTERNALERROR", Assert.Throws<InvalidOperationException>(() => new ApplicationSoftwareUpdate("G1").GetApplicationUpdates(failed)).Message);

                XmlDocument noChecksum = new XmlDocument();
                noChecksum.LoadXml("<software-update><software-update-content><version path=\"G1/1.1.0.0/package.zip\" ver=\"1.1.0.0\" size=\"1\"/></software-update-content></software-update>");
                ApplicationSoftwareUpdate withoutChecksum = new ApplicationSoftwareUpdate("G1");
                withoutChecksum.GetApplicationUpdates(noChecksum);
                // A version element without a checksum attribute still yields a package, and its
                // Checksum is null.
                Assert.Null(withoutChecksum.Packages[0].Checksum);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void CheckApplicationWaitsOnlyWhenNewerVersionExists()
        {
            var server = Fixtures.StartUpdateServer("1.1.0.0");
            try
            {
                UpdateMenager.GlobalLink = server.BaseAddress + "Updates";
                UpdateMenager newer = new UpdateMenager();
                newer.CheckApplication(new ArgsParser { Guid = "G1", Version = "1.0.0.0" });
                Assert.True(newer.WaitForResponse);

                UpdateMenager current = new UpdateMenager();
                current.CheckApplication(new ArgsParser { Guid = "G1", Version = "1.1.0.0" });
                // At the same version as the server's newest, nothing is offered and no answer is
                // awaited.
                Assert.False(current.WaitForResponse);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void AdminWindowListsTheVersionsNewestFirst()
        {
            var server = Fixtures.StartUpdateServer("1.1.0.0", "1.2.0.0");
            try
            {
                AdminUpdateMenager.UpdateServer = server.BaseAddress + "Updates";
                using (AdminUpdateMenager aum = new AdminUpdateMenager(new ArgsParser { Guid = "G1", Version = "1.0.0.0" }))
                {
                    // Show creates the handle and raises Load; the list is read only after this.
                    aum.Show();
                    System.Windows.Forms.ListView lv = (System.Windows.Forms.ListView)aum.Controls["lvAvaibleVersions"];
                    // Rows are numbered from 1 with the newest first, and each text joins the
                    // number, the name subitem and the version subitem.
                    Assert.Equal(new[] { "1 Demo 1.2.0.0", "2 Demo 1.1.0.0" },
                        lv.Items.Cast<System.Windows.Forms.ListViewItem>().Select(i => i.Text + " " + i.SubItems[1].Text + " " + i.SubItems[2].Text));
                }
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
