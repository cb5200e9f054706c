// Stand-in (stubs/online): starts the stand-in servers on loopback until stdin closes or Ctrl+C.
//   mono OnlineStubs.exe [portal=URL] [relay=URL] [sms=URL]
// Each server listens at its default address below unless given another; more servers go in
// Servers().
using System;
using System.Collections.Generic;
using System.Threading;

namespace OnlineStubs
{
    public static class Program
    {
        public static readonly Dictionary<string, string> Defaults = new Dictionary<string, string>
        {
            { "portal", "http://127.0.0.1:18180/" },
            { "relay", "http://127.0.0.1:18181/" },
            { "sms", "http://127.0.0.1:18183/ClientSMS" }
        };

        /// <summary>
        /// The servers to start, by name, at the addresses given.
        /// </summary>
        public static IEnumerable<Tuple<string, Action, IDisposable>> Servers(IDictionary<string, string> addresses)
        {
            var portal = new BookingPortal(addresses["portal"]);
            yield return Tuple.Create<string, Action, IDisposable>("portal " + portal.BaseUrl, portal.Start, portal);
            var relay = new Relay(addresses["relay"]);
            yield return Tuple.Create<string, Action, IDisposable>("relay " + relay.BaseUrl, relay.Start, relay);
            var sms = new SmsService(addresses["sms"]);
            yield return Tuple.Create<string, Action, IDisposable>("sms " + sms.Address, sms.Start, sms);
        }

        public static int Main(string[] args)
        {
            var addresses = new Dictionary<string, string>(Defaults);
            foreach (string arg in args)
            {
                int eq = arg.IndexOf('=');
                if (eq <= 0 || !addresses.ContainsKey(arg.Substring(0, eq)))
                {
                    Console.Error.WriteLine("usage: OnlineStubs.exe [name=URL]... with name among " + string.Join(", ", Defaults.Keys));
                    return 2;
                }
                addresses[arg.Substring(0, eq)] = arg.Substring(eq + 1);
            }
            var started = new List<IDisposable>();
            foreach (var server in Servers(addresses))
            {
                server.Item2();
                started.Add(server.Item3);
                Console.WriteLine("listening: " + server.Item1);
            }
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); }) { IsBackground = true }.Start();
            stop.WaitOne();
            started.ForEach(s => s.Dispose());
            return 0;
        }
    }
}
