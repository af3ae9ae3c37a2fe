using System;
using System.IO;
using GameServer;
using Player;
using UnityEngine;
using Xunit;

namespace Tests.Game
{
    /// <summary>The stand-in server on a free port and the stand-in player with its own data folder, as a player starts them.</summary>
    public abstract class PlayerTestBase : IDisposable
    {
        protected readonly string Data = Path.Combine(Path.GetTempPath(), "velteto-test-" + Guid.NewGuid().ToString("N"));
        protected Server Server { get; private set; }
        protected PlayerHost Player { get; private set; }

        protected PlayerTestBase(ushort protocol = 12)
        {
            Server = new Server(0, protocol, Accounts.Load(Path.Combine(AppContext.BaseDirectory, "accounts.json")));
            Server.Start();
            StartPlayer();
        }

        protected void StartPlayer()
        {
            EngineHost.Reset();
            Player = new PlayerHost(Data) { FrameSleepMilliseconds = 3 };
            Player.Start();
        }

        protected void Do(params string[] lines)
        {
            foreach (string line in lines) Player.Execute(line);
        }

        /// <summary>Runs the commands, then frames until the output (the game's log and the in-process server's) holds the text.</summary>
        protected void WaitForOutput(string text, params string[] lines)
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Do(lines);
                WaitFor(() => output.ToString().Contains(text));
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        protected static string Text(string path) => Show(path).Split(": ", 2)[1].Trim().Trim('"');

        /// <summary>What the player sees under the path, or nothing when it is not shown.</summary>
        protected static string Show(string path)
        {
            try { return PlayerHost.Show(path); }
            catch (ArgumentException) { return ""; }
        }

        /// <summary>Runs frames until the condition holds, for at most that many seconds of real time (the server keeps real time).</summary>
        protected void WaitFor(Func<bool> condition, float seconds = 20f)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < seconds && !condition()) Player.Frames(PlayerHost.FrameSeconds);
            Assert.True(condition(), "timed out");
            Player.Frames(PlayerHost.FrameSeconds);
        }

        protected static VelteTo.Managers.WorldManager World => VelteTo.Managers.WorldManager.Instance;
        protected static Transform Me => World.LocalPlayer.WorldCharacter.transform;

        /// <summary>A private field of the project's object, as the scene set it or the object keeps it.</summary>
        protected static T Get<T>(object target, string field)
            => (T)target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);

        protected static bool Shown(string path) => Show("MainMenu").Contains(path);

        protected Character Ada => Server.Accounts.Find("ada@example.com").Character;

        /// <summary>A bag slot by its path, and the name it shows ("" for an empty slot).</summary>
        protected static string Slot(int i) => $"InventoryWindow/contentRect/InventoryItem(Clone)[{i}]";

        protected static string Name(int i) => Name(Slot(i));

        protected static string Name(string slot) => Show(slot + "/nameText") == "" ? "" : Text(slot + "/nameText");

        /// <summary>Connects to the server and waits for the login panel (downloading and rendering first when the caches are missing).</summary>
        protected void Connect()
        {
            Do($"type hostField localhost:{Server.Port}", "click connectButton");
            WaitFor(() => Shown("loginPanelGameObject/loginButton"));
        }

        protected void LogIn(string email, string password)
        {
            Do($"type usernameField {email}", $"type passwordField {password}", "click loginButton");
        }

        /// <summary>Logs in as Ada and waits until the world and the player's own data have arrived.</summary>
        protected void EnterWorld()
        {
            Connect();
            LogIn("ada@example.com", "lighthouse");
            WaitFor(() => VelteTo.Managers.WorldManager.Instance?.LocalPlayer != null && VelteTo.Managers.UIManager.Instance.InventoryUI.Items.Count == Ada.Inventory.Count);
        }

        public void Dispose()
        {
            Player.Quit();
            Server.Stop();
            EngineHost.Reset();
            if (Directory.Exists(Data)) Directory.Delete(Data, true);
        }
    }
}
