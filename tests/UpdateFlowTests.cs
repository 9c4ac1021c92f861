using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using privolio.UpdateSystem;
using Xunit;

namespace Security.Tests
{
    public class UpdateFlowTests
    {
        // Starts the download as the tray menu does, answers the install question with the given
        // button and returns the application folder once the updater has closed; the texts of the
        // balloons shown meanwhile go into balloons (Mono shows a balloon as a form with its text).
        private static string RunFlow(string button, string process, Action<ApplicationSoftwareUpdate> beforeDownload = null, Action<string> afterAnswer = null, string app = null, List<string> balloons = null)
        {
            var server = Fixtures.StartUpdateServer("1.1.0.0", "1.2.0.0");
            bool closed = false;
            try
            {
                // The address is static, so it is set before the manager is created and checks
                // against this server.
                UpdateMenager.GlobalLink = server.BaseAddress + "Updates";
                app = app ?? Fixtures.TempDir();
                if (balloons != null)
                    new Thread(() =>
                    {
                        // closed is set only in the finally block, so this polling stops once
                        // RunFlow returns or throws; a balloon text is recorded once, however long
                        // it stays open.
                        for (; !closed; Thread.Sleep(50))
                            foreach (Form f in OpenForms())
                                if (f.GetType().Name == "BalloonWindow" && !balloons.Contains(f.Text))
                                    balloons.Add(f.Text);
                    }) { IsBackground = true }.Start();
                UpdateMenager um = new UpdateMenager();
                um.CheckApplication(new ArgsParser { Guid = "G1", Version = "1.0.0.0", Path = app + "/", ProcessName = process });
                Assert.True(um.WaitForResponse);
                // The private package list is read by reflection so a test can change checksums
                // after the check and before any package is downloaded.
                beforeDownload?.Invoke((ApplicationSoftwareUpdate)typeof(UpdateMenager).GetField("asu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(um));

                new Thread(() =>
                {
                    // This gives up after 300 tries at 100 ms, about 30 seconds; if the question
                    // never shows, nothing is clicked.
                    for (int i = 0; i < 300; i++)
                    {
                        Form question = OpenForms().FirstOrDefault(f => f is InstallQuestion);
                        if (question != null && question.Visible)
                        {
                            Button b = (Button)question.Controls[button];
                            // a button that isn't offered can't be clicked: the question then closes as Cancel
                            question.Invoke(new Action(() => { b.PerformClick(); question.Close(); }));
                            // This runs on this answering thread right after the click, so a test
                            // can watch the folder while the updater carries on.
                            afterAnswer?.Invoke(app);
                            return;
                        }
                        Thread.Sleep(100);
                    }
                }) { IsBackground = true }.Start();

                // The handler is private and takes the (sender, EventArgs) pair of a menu click,
                // so it is found by that exact signature and called with a null sender.
                typeof(UpdateMenager).GetMethod("DownloadUpdates", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(object), typeof(EventArgs) }, null)
                    .Invoke(um, new object[] { null, EventArgs.Empty });
                // Without a form this loop runs until Application.Exit is called; the return below
                // depends on the updater ending it, or the test hangs.
                System.Windows.Forms.Application.Run();
                return app;
            }
            finally
            {
                closed = true;
                server.Stop();
            }
        }

        // the forms open now; the updater opens and closes them on other threads meanwhile
        private static Form[] OpenForms()
        {
            // Enumerating OpenForms throws InvalidOperationException when another thread adds or
            // removes a form meanwhile, so the copy is retried until one pass completes.
            while (true)
                try
                {
                    return System.Windows.Forms.Application.OpenForms.Cast<Form>().ToArray();
                }
                catch (InvalidOperationException)
                {
                }
        }

        [Fact]
        public void InstallAnswerExtractsEveryPackageIntoPath()
        {
            // No running process matches this name, so the install answer does not have to wait
            // and every listed package is extracted.
            string app = RunFlow("bWaitForEnd", "no-such-process");
            Assert.Equal("1.2.0.0", File.ReadAllText(Path.Combine(app, "ver.txt")));
        }

        [Fact]
        public void CancelInstallsNothing()
        {
            Assert.False(File.Exists(Path.Combine(RunFlow("bCancel", "no-such-process"), "ver.txt")));
        }

        [Fact]
        public void PackageWithWrongMd5IsNotInstalled()
        {
            string app = RunFlow("bWaitForEnd", "no-such-process", asu => asu.Packages[1].Checksum = "00000000000000000000000000000000");
            Assert.Equal("1.1.0.0", File.ReadAllText(Path.Combine(app, "ver.txt")));
        }

        [Fact]
        public void PackagesThatFailToDownloadOrHaveNoChecksumAreNotInstalled()
        {
            // a folder where the first package's file is to be written makes its download fail
            string blocked = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Jalmerix Update Application", "G1", "1.1.0.0", "package.zip");
            // Any earlier file is removed first so that a folder can take its path.
            if (File.Exists(blocked))
                File.Delete(blocked);
            Directory.CreateDirectory(blocked);
            try
            {
                var balloons = new List<string>();
                // The first package fails to download and the second has no checksum, so neither
                // may write ver.txt.
                string app = RunFlow("bWaitForEnd", "no-such-process", asu => asu.Packages[1].Checksum = null, balloons: balloons);
                Assert.False(File.Exists(Path.Combine(app, "ver.txt")));
                Assert.Contains("Nie wszystkie aktualizacje zostały zainstalowane", balloons);
                Assert.DoesNotContain("Aktualizacje zostały poprawnie zainstalowane", balloons);
            }
            finally
            {
                // The non-recursive delete removes the blocking folder so that later runs can
                // download this package again.
                Directory.Delete(blocked);
            }
        }

        [Fact]
        public void EntryThatCannotBeExtractedIsNotReportedAsInstalled()
        {
            string app = Fixtures.TempDir();
            // A folder named ver.txt stands where the packages' file must be extracted, so that
            // extraction fails.
            Directory.CreateDirectory(Path.Combine(app, "ver.txt"));
            var balloons = new List<string>();
            RunFlow("bWaitForEnd", "no-such-process", app: app, balloons: balloons);
            Assert.Contains("Nie wszystkie aktualizacje zostały zainstalowane", balloons);
            Assert.DoesNotContain("Aktualizacje zostały poprawnie zainstalowane", balloons);
        }

        // the application's process, a copy of sleep under its own name
        private static Process StartApplication()
        {
            // The copy is named after the process name passed to RunFlow, so the updater finds it
            // among the running processes.
            string exe = Path.Combine(Fixtures.TempDir(), "secdemoapp");
            File.Copy("/bin/sleep", exe);
            Process.Start("chmod", "+x " + exe).WaitForExit();
            // It sleeps for 60 seconds, far longer than a test waits, so it only ends early if it
            // is killed.
            return Process.Start(exe, "60");
        }

        [Fact]
        public void CloseProcessAnswerKillsTheApplicationAndInstalls()
        {
            Process application = StartApplication();
            string app = RunFlow("bCloseProcess", "secdemoapp");
            // Exiting within 5 seconds shows the process was killed, not that its sleep ran out.
            Assert.True(application.WaitForExit(5000));
            Assert.Equal("1.2.0.0", File.ReadAllText(Path.Combine(app, "ver.txt")));
        }

        [Fact]
        public void WaitForEndAnswerInstallsOnceTheApplicationEnds()
        {
            Process application = StartApplication();
            bool installedBeforeEnd = true;
            string app = RunFlow("bWaitForEnd", "secdemoapp", null, dir =>
            {
                // After two seconds with the application still running, ver.txt must be absent;
                // the kill then lets the waiting updater install.
                Thread.Sleep(2000);
                installedBeforeEnd = File.Exists(Path.Combine(dir, "ver.txt"));
                if (!application.HasExited)
                    application.Kill();
            });
            Assert.False(installedBeforeEnd);
            Assert.Equal("1.2.0.0", File.ReadAllText(Path.Combine(app, "ver.txt")));
        }
    }
}
