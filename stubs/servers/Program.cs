// Starts a stand-in server on 127.0.0.1 and keeps it running until the process is stopped:
//   StubServers.exe update <packages folder> <port>
//   StubServers.exe license <port> <application id>...
using System;
using System.Linq;
using System.Threading;

namespace StubServers
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            StubServer server;
            if (args.Length == 3 && args[0] == "update")
                server = new UpdateServer(args[1], int.Parse(args[2]));
            else if (args.Length >= 2 && args[0] == "license")
                server = new LicenseServer(int.Parse(args[1]), args.Skip(2));
            else
            {
                Console.Error.WriteLine("usage: StubServers.exe update <folder> <port> | license <port> <app id>...");
                return 2;
            }
            server.Start();
            Console.WriteLine("Listening on " + server.BaseAddress);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
