// STAND-IN for the vendor's services, started together by this one program:
//  - the SOLVEREX web API (http://127.0.0.1:<port>/), working in memory from seed.json (SolverexApi.cs);
//  - the vendor's activation/update server (127.0.0.1:30200): answers the version and the update file
//    it is started with, and refuses every registration: it never registers anything;
//  - the vendor's news feed (http://127.0.0.1:<feed-port>/category/solverex/feed), serving feed.xml.
// Options: --port 5080 --vendor-port 30200 --feed-port 80 --version 1.0.0.0 --update-file <path>
//          --seed <path> (default seed.json beside the program). Ctrl-C stops it.
using System;
using System.Threading;

namespace SolverexStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            ServerOptions options = new ServerOptions();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string value = args[i + 1];
                switch (args[i])
                {
                    case "--port": options.Port = int.Parse(value); break;
                    case "--vendor-port": options.VendorPort = int.Parse(value); break;
                    case "--feed-port": options.FeedPort = int.Parse(value); break;
                    case "--version": options.Version = value; break;
                    case "--update-file": options.UpdateFile = value; break;
                    case "--seed": options.SeedFile = value; break;
                    default: Console.Error.WriteLine("Unknown option " + args[i]); return 2;
                }
            }

            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            using (StandInServer server = StandInServer.Start(options))
            {
                Console.WriteLine("SOLVEREX API on http://127.0.0.1:" + options.Port + "/, vendor server on 127.0.0.1:" + options.VendorPort
                    + ", feed on http://127.0.0.1:" + options.FeedPort + "/category/solverex/feed. Ctrl-C stops.");
                stop.WaitOne();
            }
            return 0;
        }
    }
}
