using System;
using System.Threading;
using Application.Libs;

namespace Examples
{
    public static partial class Program
    {
        // Reads cfl.data, checks the licence against the licence server, prints the status changes
        // and the result, and writes cfl.data and checkLicenseLog.log beside the program.
        static int License(string configAddress, string guid, string version)
        {
            xLicenseMenager.WEBSERVER = configAddress;
            xLicenseMenager lm = xLicenseMenager.Current;
            lm.DebugModule = true;
            lm.Deserialize();

            ManualResetEvent run = new ManualResetEvent(false);
            lm.StatusChanged += sender =>
            {
                Console.WriteLine("Status: " + sender.Status);
                if (sender.Status == xLicenseStatus.Run) run.Set();
            };
            lm.CheckLicense(guid, new Version(version));
            run.WaitOne();

            Console.WriteLine("IsValid: " + lm.IsValid(guid));
            lm.Dispose();
            return 0;
        }
    }
}
