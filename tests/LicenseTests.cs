using System;
using System.Threading;
using Application.Libs;
using StubServers;
using Xunit;

namespace Security.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void RefusedCheckLeavesLicenceInvalidAfterRun()
        {
            LicenseServer server = new LicenseServer(Fixtures.FreePort(), new[] { "G1" });
            server.Start();
            try
            {
                xLicenseMenager.WEBSERVER = server.BaseAddress + "net_config.xml";
                xLicenseMenager lm = xLicenseMenager.Current;
                lm.LicenseData = new xLicenseDataCollection();
                ManualResetEvent run = new ManualResetEvent(false);
                // The test waits for the Run status. The handler is removed afterwards so it
                // cannot fire during later tests on the same shared instance.
                xLicenseMenagerStatusChanged onChange = sender => { if (sender.Status == xLicenseStatus.Run) run.Set(); };
                lm.StatusChanged += onChange;
                lm.CheckLicense("G1", new Version(1, 0));
                // The ten-second limit makes a check that never reaches Run fail the test instead
                // of hanging it.
                Assert.True(run.WaitOne(10000));
                lm.StatusChanged -= onChange;

                Assert.False(lm.IsValid("G1"));
                // A refused check must add no entry for G1.
                Assert.Empty(lm.LicenseData);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void DisposeWritesDataThatDeserializeReadsBackAndExpiredTrialStaysInvalid()
        {
            xLicenseMenager lm = xLicenseMenager.Current;
            lm.LicenseData = new xLicenseDataCollection
            {
                new xLicenseData { Guid = "G1", IsTrial = true, TimeExpired = DateTime.Today.AddDays(-1) },
                new xLicenseData { Guid = "G2", IsTrial = false }
            };
            // Here Dispose is what writes the data. Deserialize then reads it into the emptied
            // collection and must keep the order G1, G2.
            lm.Dispose();

            lm.LicenseData = new xLicenseDataCollection();
            lm.Deserialize();

            Assert.Equal(new[] { "G1", "G2" }, lm.LicenseData.ConvertAll(d => d.Guid));
            // G1's trial ended yesterday, so it is invalid. G2 is not a trial and is valid even
            // though its TimeExpired was never set.
            Assert.False(lm.IsValid("G1", false));
            Assert.True(lm.IsValid("G2", false));
        }

        [Fact]
        public void LicenceDataRoundTripsEncryptedAndPlain()
        {
            foreach (bool hash in new[] { true, false })
            {
                xLicenseData data = new xLicenseData { Guid = "G1", IsTrial = false, TimeExpired = new DateTime(2030, 1, 2), HashSerialize = hash };
                string text = data.Serialize();
                // With HashSerialize on, the plain Guid element must not appear in the text; with
                // it off, it must appear.
                Assert.Equal(!hash, text.Contains("<Guid>G1</Guid>"));

                // The reader needs the same HashSerialize setting as the writer to read the text
                // back.
                xLicenseData back = new xLicenseData { HashSerialize = hash };
                back.UnSerialize(text);
                Assert.Equal("G1", back.Guid);
                Assert.False(back.IsTrial);
                Assert.Equal(new DateTime(2030, 1, 2), back.TimeExpired);
            }
        }
    }
}
