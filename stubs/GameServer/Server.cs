// Stand-in of the game's server: listens on 127.0.0.1 and runs a session for each client.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;

namespace GameServer
{
    public partial class Server
    {
        private readonly TcpListener _listener;
        private readonly List<Session> _sessions = new List<Session>();

        public Server(int port, ushort protocolVersion, Accounts accounts)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            ProtocolVersion = protocolVersion;
            Accounts = accounts;
        }

        public int Port { get; private set; }
        public ushort ProtocolVersion { get; }
        public Accounts Accounts { get; }
        public WorldContent Content { get; } = new WorldContent();
        public World World { get; } = new World();
        internal IReadOnlyList<Session> Sessions { get { lock (_sessions) return _sessions.ToList(); } }
        public RSA Rsa { get; } = RSA.Create(2048);
        public string News { get; set; } = "The harbour is open again. Welcome to the world!";

        public uint PlayerCount { get { lock (_sessions) return (uint)_sessions.Count(s => s.Account != null); } }

        public bool IsLoggedIn(Account account) { lock (_sessions) return _sessions.Any(s => s.Account == account); }

        /// <summary>Every few seconds the other player, Bram, walks to the other end of his round.</summary>
        private void Patrol(object state)
        {
            ServerEntity bram = World.Entities.FirstOrDefault(e => e.Name == "Bram");
            if (bram == null) return;
            (float x, float z) = bram.Position();
            List<(float x, float z)> path = Movement.FindPath(Content.Map, x, z, x < 103f ? 106f : 100f, 30f);
            if (path == null) return;
            bram.Walk(path);
            foreach (Session s in Sessions.Where(s => s.IsInWorld)) s.SendMove(bram, path);
        }

        /// <summary>The world's tick, four a second (NetworkManager.ServerWorldTicksPerSecond): each player in the world takes its turn.</summary>
        private void Tick(object state)
        {
            foreach (Session s in Sessions.Where(s => s.IsInWorld))
            {
                try { s.Tick(); }
                catch (System.IO.IOException) { }
                catch (ObjectDisposedException) { }
            }
        }

        public void Start()
        {
            _patrol = new Timer(Patrol, null, 4000, 4000);
            _callOut = new Timer(CallOut, null, 20000, 20000);
            int tick = 1000 / VelteTo.Managers.NetworkManager.ServerWorldTicksPerSecond;
            _tick = new Timer(Tick, null, tick, tick);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "accept" }.Start();
        }

        private Timer _patrol, _callOut, _tick;

        public void Stop()
        {
            _patrol?.Dispose();
            _callOut?.Dispose();
            _tick?.Dispose();
            _listener.Stop();
            lock (_sessions)
            {
                foreach (Session session in _sessions.ToList()) session.Close();
            }
        }

        internal void Remove(Session session)
        {
            lock (_sessions) _sessions.Remove(session);
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    var session = new Session(this, client);
                    lock (_sessions) _sessions.Add(session);
                    session.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        public static void Log(string message)
        {
            lock (typeof(Console)) Console.WriteLine("[server] " + message);
        }
    }
}
