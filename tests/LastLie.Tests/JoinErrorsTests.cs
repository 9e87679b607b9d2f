/*
 * Drives joins from the Play page against an unknown host name and against a port with no
 * listener, checking the error shown and that the connection falls back to Offline. A third test
 * hosts a room capped at one player and sends a separate player process to join it. It also hands
 * a request carrying an old version straight to the approval callback.
 */
using LastLie.Data;
using LastLie.Networking;
using Unity.Netcode;
using Xunit;
using static LastLie.Tests.BootedGame;

namespace LastLie.Tests
{
    /// <summary>Joining by address, and each way a join fails, as the player sees it.</summary>
    [Collection("Booted game")]
    public class JoinErrorsTests
    {
        public JoinErrorsTests() => Boot();

        static void JoinFromPlayPage(string address, int port)
        {
            BackToMenu();
            Click(Manager.Menu, "Play");
            Field(Manager.Play, "Host address").text = address;
            // Index 1 picks the second field with the "Port" placeholder; HostFromPlayPage fills
            // the first one.
            Field(Manager.Play, "Port", 1).text = port.ToString();
            Click(Manager.Play, "Join");
        }

        [Fact]
        public void An_unknown_host_is_named_in_the_error()
        {
            JoinFromPlayPage("nosuchhost.invalid", 7777);
            Assert.True(RunUntil(() => Shows("Couldn't find the host \"nosuchhost.invalid\"")));
            Assert.Equal(ConnectionState.Offline, ConnectionService.Instance.State);
        }

        [Fact]
        public void A_port_where_nobody_listens_cannot_be_reached()
        {
            // FreePort stops its listener before returning, so nothing answers on that port; this
            // wait gets 30 seconds instead of the 15-second default.
            JoinFromPlayPage("127.0.0.1", FreePort());
            Assert.True(RunUntil(() => Shows("Could not reach the room."), 30f));
            Assert.Equal(ConnectionState.Offline, ConnectionService.Instance.State);
        }

        [Fact]
        public void A_full_room_and_another_version_are_refused_with_their_reasons()
        {
            BackToMenu();
            int max = GameDatabase.Config.maxPlayers;
            // With maxPlayers at 1 the host alone fills the room; the finally block restores this
            // shared config, which later tests in the same booted game read.
            GameDatabase.Config.maxPlayers = 1;
            try
            {
                int port = HostFromPlayPage();
                using var client = PlayerProcess.Start("full", $"-join 127.0.0.1 -port {port} -quitafter 20");
                Assert.True(RunUntil(() => client.Has("The room is full."), 30f), client.ToString());

                var payload = new ConnectionPayload { name = "Old", playerKey = "k", version = "0.0.1" };
                var response = new NetworkManager.ConnectionApprovalResponse();
                NetworkManager.Singleton.ConnectionApprovalCallback(new NetworkManager.ConnectionApprovalRequest { ClientNetworkId = 9, Payload = payload.Encode() }, response);
                Assert.False(response.Approved);
                Assert.StartsWith("Version mismatch.", response.Reason);
            }
            finally
            {
                GameDatabase.Config.maxPlayers = max;
            }
        }
    }
}
