/*
 * Covers joining as a second player. GameHarness.Join connects another NetworkManager over
 * loopback to the host started by GameHarness.Host, and the tests check PlayerManager, the
 * connected client list, captured log output and the menu UI. Menu-driven cases start from
 * GameHarness.Boot and work the menus by object name through Run commands. Calling Boot with
 * keepData keeps saved preferences, so the next start can be checked for what it remembered.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZenleVia.PlanetFactory.Player;

namespace ZenleVia.PlanetFactory.Tests
{
    public class JoinTests
    {
        /// <summary>
        /// First throws when no component's GameObject has that name, so renaming a UI object fails
        /// the lookup directly.
        /// </summary>
        private static T Find<T>(string name) where T : Component =>
            UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None).First(c => c.gameObject.name == name);

        /// <summary>
        /// Binding to port 0 makes the system pick an unused loopback port; stopping the listener
        /// frees it again, so a join to that port finds nothing listening.
        /// </summary>
        private static ushort FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            ushort port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void AJoinerOverLoopbackGetsItsOwnPlayerAndPlanetAndLosesThemOnLeaving()
        {
            GameHarness.Host("Alice");
            NetworkManager joiner = null;
            // Output captures everything logged while the join runs, so the host's lines about Bob
            // can be checked.
            string log = GameHarness.Output(() => joiner = GameHarness.Join("Bob"));

            Assert.Contains("Added player data for playerID: 1, Username: Bob", log);
            Assert.Contains("Connected as client 1", log);
            // Bob is the second connection, so he gets client id 1 after the host's 0.
            Assert.Equal(1ul, PlayerManager.Instance.GetPlayerInfoByName("Bob").Value.ClientId);
            var (player, planet) = PlayerManager.Instance.GetPlayerObjects(1).Value;
            Assert.True(player.IsSpawned && planet.IsSpawned);
            Assert.NotSame(PlayerManager.Instance.GetPlayerPlanet(0), planet);
            GameHarness.Step(1f);

            log = GameHarness.Output(() =>
            {
                joiner.Shutdown();
                // Await blocks until the host has dropped Bob's record; the further short step
                // runs inside the capture, so anything logged just after the removal is also
                // checked for errors.
                GameHarness.Await(() => PlayerManager.Instance.GetAllPlayerInfo().Length == 1);
                GameHarness.Step(0.1f);
            });
            Assert.Contains("Removed tracked player and planet for playerID: 1", log);
            Assert.DoesNotContain("[Error]", log);
            Assert.Null(PlayerManager.Instance.GetPlayerObjects(1));
            // Unity's overloaded == reports destroyed objects as null, so this proves Bob's player
            // and planet were destroyed and not merely untracked.
            Assert.True(planet == null && player == null);
            Assert.Equal(new ulong[] { 0 }, NetworkManager.Singleton.ConnectedClientsIds);
        }

        [Fact]
        public void OnceConnectedTheMenusLeaveTheScreenAndComeBackAtTheMainMenuWhenTheHostQuits()
        {
            GameHarness.Host("Alice");
            NetworkManager joiner = GameHarness.Join("Bob");
            Assert.DoesNotContain("button 'Back'", Commands.Screen());

            // Shutting down the host must disconnect the joiner, and its menus then come back
            // showing the Quit button.
            NetworkManager.Singleton.Shutdown();
            GameHarness.Await(() => !joiner.IsListening);
            string screen = Commands.Screen();
            Assert.Contains("button 'Quit' (QuitButton)", screen);
            Assert.DoesNotContain("Start Host", screen);
        }

        /// <summary>
        /// Each row breaks one field. The join button must stay non-interactable, invoking its
        /// onClick directly must log the matching warning, and networking must never start.
        /// </summary>
        [Theory]
        [InlineData("Bob", "127.0.0.1", "abc", "Port number must be a valid integer between 1 and 65535.")]
        [InlineData("Bob", "", "7777", "IP address cannot be empty.")]
        [InlineData("", "127.0.0.1", "7777", "Username cannot be empty.")]
        public void JoinGameRefusesABadPortAddressOrName(string name, string ip, string port, string warning)
        {
            GameHarness.Boot();
            GameHarness.Run("click Join", $"type UsernameInput {name}", $"type IpInput {ip}", $"type PortInput {port}");
            var join = Find<Button>("JoinGameButton");
            Assert.False(join.interactable);

            Assert.Contains(warning, GameHarness.Output(() => join.onClick.Invoke()));
            Assert.False(NetworkManager.Singleton.IsListening);
        }

        [Fact]
        public void AFailedJoinIsLoggedTheMenuStaysUsableAndTheAddressIsRememberedAtTheNextStart()
        {
            GameHarness.Boot();
            GameHarness.Run("click Join");
            // With nothing saved, the join menu offers loopback and port 7777.
            Assert.Equal("127.0.0.1", Find<TMP_InputField>("IpInput").text);
            Assert.Equal("7777", Find<TMP_InputField>("PortInput").text);

            ushort port = FreePort();
            string log = GameHarness.Output(() =>
            {
                // localhost resolves to loopback, where the free port has no listener, so the
                // connection fails and the network stops listening.
                GameHarness.Run("type UsernameInput Bob", "type IpInput localhost", $"type PortInput {port}", "click Join Game");
                GameHarness.Await(() => !NetworkManager.Singleton.IsListening);
            });
            Assert.Contains($"Disconnected: Failed to connect to localhost:{port}", log);
            // After the failure the join button must be usable again.
            Assert.True(Find<Button>("JoinGameButton").interactable);

            // Restarting with kept data must refill the join fields with the address and port of
            // the failed attempt.
            GameHarness.Boot(keepData: true);
            GameHarness.Run("click Join");
            Assert.Equal("localhost", Find<TMP_InputField>("IpInput").text);
            Assert.Equal(port.ToString(), Find<TMP_InputField>("PortInput").text);
        }
    }
}
