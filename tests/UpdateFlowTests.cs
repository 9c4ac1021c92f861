using System;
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
        // button and returns the application folder once the updater has closed.
        private static string RunFlow(string button, string process)
        {
            var server = Fixtures.StartUpdateServer("1.1.0.0", "1.2.0.0");
            try
            {
                UpdateMenager.GlobalLink = server.BaseAddress + "Updates";
                string app = Fixtures.TempDir();
                UpdateMenager um = new UpdateMenager();
                um.CheckApplication(new ArgsParser { Guid = "G1", Version = "1.0.0.0", Path = app + "/", ProcessName = process });
                Assert.True(um.WaitForResonse);

                new Thread(() =>
                {
                    for (int i = 0; i < 300; i++)
                    {
                        Form question = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(f => f is InstallQuestion);
                        if (question != null && question.Visible)
                        {
                            Button b = (Button)question.Controls[button];
                            question.Invoke(new Action(b.PerformClick));
                            return;
                        }
                        Thread.Sleep(100);
                    }
                }) { IsBackground = true }.Start();

                typeof(UpdateMenager).GetMethod("DownloadUpdates", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(object), typeof(EventArgs) }, null)
                    .Invoke(um, new object[] { null, EventArgs.Empty });
                System.Windows.Forms.Application.Run();
                return app;
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void InstallAnswerExtractsEveryPackageIntoPath()
        {
            string app = RunFlow("bWaitForEnd", "no-such-process");
            Assert.Equal("1.2.0.0", File.ReadAllText(Path.Combine(app, "ver.txt")));
        }

        [Fact]
        public void CancelInstallsNothing()
        {
            Assert.False(File.Exists(Path.Combine(RunFlow("bCancel", "no-such-process"), "ver.txt")));
        }
    }
}
