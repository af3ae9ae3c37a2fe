/*
 * Exercises the main menu against a local server: connecting, failures to connect, the on-disc
 * cache of map, item and enchantment data with its rendered images, logins and saved options.
 * Tests that restart call Player.Quit and then StartPlayer, and connect again, so the second run
 * sees only what persisted on disc or in PlayerPrefs. Png reads width, height and colour type
 * straight from a PNG's header bytes, so image sizes can be checked without loading the images.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using GameServer;
using UnityEngine;
using VelteTo.Managers;
using VelteTo.Network;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// Tests here start at the menu: the class enters no world, and each test connects or types a
    /// host itself.
    /// </summary>
    public class MainMenuTests : PlayerTestBase
    {
        private string Cache => Path.Combine(Data, "cache");

        /// <summary>
        /// In a PNG, the 8-byte signature and the IHDR chunk's length and type come first. That
        /// puts the big-endian width at bytes 16–19, the height at 20–23 and the colour type at
        /// byte 25, where 2 is RGB and 6 is RGBA.
        /// </summary>
        private static (int, int, byte) Png(string path)
        {
            byte[] b = File.ReadAllBytes(path);
            return (b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19], b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23], b[25]);
        }

        [Fact]
        public void ConnectingShowsTheStatusPlayerCountAndNews()
        {
            Connect();
            Assert.Equal("Connected", Text("statusText"));
            Assert.Equal("<b>0</b> player(s) in the world", Text("playerCountText"));
            Assert.Equal(Server.News, Text("newsText"));
        }

        [Fact]
        public void ConnectingWhereNoServerListensShowsTheErrorAndConnectCanBeTriedAgain()
        {
            // Binding to port 0 makes the OS pick a free port. Stopping the listener at once
            // leaves nothing listening there, so the connect must fail.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Do($"type hostField localhost:{port}", "click connectButton");
            WaitFor(() => Show("errorText").Contains("Failed to connect to localhost"));
            // Either line ending is accepted. The "[button]" suffix shows that the connect button
            // is back and can be pressed again.
            WaitFor(() => Show("connectButton").EndsWith("[button]\n") || Show("connectButton").EndsWith("[button]\r\n"));
            Assert.Equal("Disconnected", Text("statusText"));
        }

        [Fact]
        public void AServerOfAnotherProtocolRejectsTheClient()
        {
            // This server is started on a free port (0) with its own settings. It is stopped in
            // finally so it never outlives the test, even if the wait times out.
            var old = new Server(0, 11, Accounts.Load(Path.Combine(AppContext.BaseDirectory, "accounts.json")));
            old.Start();
            try
            {
                Do($"type hostField localhost:{old.Port}", "click connectButton");
                WaitFor(() => Show("errorText").Contains("Connection rejected. Your client may be out of date.") && Text("statusText") == "Disconnected");
            }
            finally
            {
                old.Stop();
            }
        }

        [Fact]
        public void TheFirstStartDownloadsTheCachesAndTheNextReadsThemFromDisc()
        {
            Connect();
            string[] files = { "galrevia.cwrld", "items.cdata", "enchantments.cdata" };
            // The write times after the first download are saved for comparison once the player
            // restarts.
            DateTime[] written = files.Select(f => File.GetLastWriteTimeUtc(Path.Combine(Cache, f))).ToArray();
            Assert.Equal(Server.Content.MapBytes, File.ReadAllBytes(Path.Combine(Cache, "galrevia.cwrld")));

            Player.Quit();
            StartPlayer();
            // After the restart, the cached versions 4, 5 and 1 are read from disc before any
            // connection is made.
            Assert.Equal((4u, 5UL, 1UL), (ResourceManager.Instance.WorldData.Version, ResourceManager.Instance.ItemCache.Version, ResourceManager.Instance.EnchantmentCache.Version));
            Connect();
            // Unchanged write times show that the second connect did not download or rewrite any
            // of the three files.
            Assert.Equal(written, files.Select(f => File.GetLastWriteTimeUtc(Path.Combine(Cache, f))));
            Assert.Equal(ConnectionState.Accepted, NetworkManager.Instance.State);
        }

        [Fact]
        public void MapTilesAndItemIconsAreRenderedIntoTheCache()
        {
            Connect();
            string maps = Path.Combine(Cache, "map-images");
            Assert.Equal(10, Directory.GetFiles(maps).Length);
            Assert.Equal((256, 256, (byte)2), Png(Path.Combine(maps, "4-2-1.png")));
            Assert.Equal((768, 768, (byte)2), Png(Path.Combine(maps, "4-map.png")));
            // GetFiles gives no guaranteed order, so both sides are sorted. The expected names are
            // icons 0 through 11 plus 20, which makes 13 files.
            Assert.Equal(Enumerable.Range(0, 12).Append(20).Select(i => $"{i}.png").OrderBy(f => f), Directory.GetFiles(Path.Combine(Cache, "item-images")).Select(Path.GetFileName).OrderBy(f => f));
            Assert.Equal((256, 256, (byte)6), Png(Path.Combine(Cache, "item-images", "4.png")));
            Assert.Equal(768, ResourceManager.Instance.MapTexture.width);
            Assert.False(ResourceManager.Instance.MinimapTilesRequireRender || ResourceManager.Instance.ItemIconsRequireRender);
        }

        [Fact]
        public void LoggingInChecksThePasswordAndAsksForTheNextScene()
        {
            Connect();
            // With only the email typed, the client rejects the input itself and stays in the
            // Accepted state.
            Do("type usernameField ada@example.com", "click loginButton");
            Assert.Equal("Illegal input", Text("errorText"));
            Assert.Equal(ConnectionState.Accepted, NetworkManager.Instance.State);

            LogIn("ada@example.com", "seashell");
            WaitFor(() => Show("errorText").Contains("The email or password you entered was incorrect"));

            // An account without a character is sent to the character creator, with its player id
            // set to 1002.
            LogIn("new@example.com", "seashell");
            WaitFor(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "CharacterCreator");
            Assert.Equal(1002UL, NetworkManager.Instance.LocalPlayerId);
        }

        [Fact]
        public void ALoginToAnAccountThatIsInAlreadyIsRefusedAndConnectWorksAgain()
        {
            // A raw TCP client logs the same account in first. The frame starts with the payload
            // length as two big-endian bytes and then a byte of 1; a 300-byte payload, for
            // example, gets the header 1, 44, 1.
            using var other = new TcpClient("127.0.0.1", Server.Port);
            var writer = new NetworkBufferWriter(new NetworkBuffer());
            // ToXmlString(false) exports only the server's public RSA key, and the password is
            // encrypted with it.
            string password = new VelteTo.Utility.EncryptionHelper(Server.Rsa.ToXmlString(false)).Encrypt("lighthouse");
            new VelteTo.Network.Packets.LoginPacket { Email = "ada@example.com", EncryptedPassword = password }.Serialize(writer);
            other.GetStream().Write(new byte[] { (byte)(writer.Offset >> 8), (byte)writer.Offset, 1 }.Concat(writer.Buffer.Data.Take(writer.Offset)).ToArray());
            // Waiting for the server's count ensures the first login is registered before the UI
            // tries the same account.
            WaitFor(() => Server.PlayerCount == 1);

            Connect();
            LogIn("ada@example.com", "lighthouse");
            // A refused login drops the connection and shows the connect button again. The final
            // click checks that reconnecting brings the login button back.
            WaitFor(() => Show("errorText").Contains("That account is already logged in") && Shown("connectButton"));
            Assert.Equal(ConnectionState.NotConnected, NetworkManager.Instance.State);
            Do("click connectButton");
            WaitFor(() => Shown("loginPanelGameObject/loginButton"));
        }

        [Fact]
        public void AnAccountWithACharacterGoesToTheGame()
        {
            Connect();
            // Return in the password field submits the login without clicking the button.
            Do("type usernameField ada@example.com", "type passwordField lighthouse", "key Return");
            WaitFor(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Game");
            Assert.Equal((ConnectionState.LoggedIn, 1001UL), (NetworkManager.Instance.State, NetworkManager.Instance.LocalPlayerId));
        }

        [Fact]
        public void RegisteringOpensTheRegistrationPage()
        {
            Connect();
            // No UI state is checked here; the test waits for the OpenURL line in the player's
            // output after the click.
            WaitForOutput("[OpenURL] https://register.example", "click registerButton");
        }

        [Fact]
        public void OptionsAreSavedOnCloseAndReadBackOnTheNextStart()
        {
            Connect();
            // Each slider moves one key step. Closing the window is what saves the options, which
            // the restart below reads back.
            Do("click optionsButton", "click sfxVolumeSlider", "key LeftArrow", "click musicVolumeSlider", "key RightArrow",
                "click chunkViewDistanceSlider", "key RightArrow", "click rememberUsernameToggle", "click OptionsWindow/closeButton");
            Assert.Equal("", Show("OptionsWindow"));
            // One right step raises the chunk view distance to 4 at once, before any restart.
            Assert.Equal(4, WorldManager.Instance.Terrain.ChunkViewDistance);

            Player.Quit();
            StartPlayer();
            Do("click optionsButton");
            // Slicing from index 9 skips a fixed-length prefix of each control's text and leaves
            // only its value.
            Assert.Equal(("0.65", "0.85", "4", "off"), (Text("sfxVolumeSlider")[9..], Text("musicVolumeSlider")[9..], Text("chunkViewDistanceSlider")[9..], Text("rememberUsernameToggle")[9..]));
            Assert.True(PlayerPrefs.HasKey("SfxVolume"));
        }
    }
}
