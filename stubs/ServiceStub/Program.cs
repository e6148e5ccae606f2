// A stand-in for the UninstallRec service: see ServiceStubServer.cs.
using System;
using System.Threading;

namespace ServiceStub
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: ServiceStub.exe <base url, e.g. http://127.0.0.1:8765/api/> <data folder>");
                return 2;
            }

            var server = new ServiceStubServer(args[0], args[1], Console.Out);
            server.Start();
            Console.WriteLine("UninstallRec service stand-in listening on " + args[0]);
            // Serves until the process is stopped.
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
