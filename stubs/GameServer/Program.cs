// Stand-in of the game's server: a console program on 127.0.0.1 that speaks the client's protocol.
// Usage: dotnet run --project stubs/GameServer [--port 7667] [--protocol 12] [--accounts FILE]
using System;
using System.IO;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 7667;
            ushort protocol = VelteTo.Managers.NetworkManager.ProtocolVersion;
            string accounts = Path.Combine(AppContext.BaseDirectory, "accounts.json");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--protocol": protocol = ushort.Parse(args[i + 1]); break;
                    case "--accounts": accounts = args[i + 1]; break;
                    default: Console.Error.WriteLine($"unknown option {args[i]}"); return;
                }
            }

            var server = new Server(port, protocol, Accounts.Load(accounts));
            server.Start();
            Console.WriteLine($"Game server listening on 127.0.0.1:{server.Port} (protocol {protocol})");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
