// Stand-in (stubs/online/TokenServer): starts the sign-in server on loopback until stdin closes or Ctrl+C.
//   mono TokenServer.exe [url=http://127.0.0.1:44300/] [accounts=accounts.json]
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace TokenServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var options = args.Select(a => a.Split(new[] { '=' }, 2)).Where(a => a.Length == 2).ToDictionary(a => a[0], a => a[1]);
            string url, accounts;
            if (!options.TryGetValue("url", out url)) url = "http://127.0.0.1:44300/";
            if (!options.TryGetValue("accounts", out accounts)) accounts = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.json");
            using (var server = new TokenServer(url, accounts))
            {
                server.Start();
                Console.WriteLine("listening: " + server.BaseUrl);
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); }) { IsBackground = true }.Start();
                stop.WaitOne();
            }
            return 0;
        }
    }
}
