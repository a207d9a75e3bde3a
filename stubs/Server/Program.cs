// Stand-in for the microblog service and the app's other hosts: the console start.
// dotnet run --project stubs/Server -- --port 5080
using System;
using System.Threading;

namespace Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 5080;
            int i = Array.IndexOf(args, "--port");
            if (i >= 0 && i + 1 < args.Length) port = int.Parse(args[i + 1]);
            using (var server = StandInServer.Start(port))
            {
                Console.WriteLine("Stand-in server on " + server.BaseUrl + " (set DRATANIA_SERVER=" + server.BaseUrl + ")");
                foreach (var u in server.Store.Users) Console.WriteLine("  user " + u.Name + " / " + u.Password + "  (" + u.ScreenName + ", uid " + u.Id + ")");
                var quit = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
                quit.WaitOne();
            }
        }
    }
}
