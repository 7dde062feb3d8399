/*
 * Runs the game in this process against a second NetworkSession that the test drives itself on
 * loopback, through Find, Join, Create, SendData and Update. Session traffic arrives on its own
 * schedule, so every check goes through WaitFor. WaitFor polls for up to ten seconds and can step
 * game frames or pump the peer before each check. Each test undoes its settings, disposes its peer
 * and leaves the match in a finally block.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using MooXna.MooNet;
using Xunit;

namespace MooXna.Tests
{
    /// <summary>
    /// The game in this process against a second peer on loopback, driven through the session
    /// API the way another copy of the game would be.
    /// </summary>
    [Collection("game")]
    public class NetworkTests
    {
        private readonly GameFixture fixture;

        public NetworkTests(GameFixture fixture)
        {
            this.fixture = fixture;
            fixture.JoinKeyboardPlayer();
            // System link is switched on for every test before anything hosts or searches.
            MooSettings.boolEnableSystemLink = true;
        }

        private static NetworkSessionProperties BuildProperties()
        {
            NetworkSessionProperties properties = new NetworkSessionProperties();
            // Property 0 carries buildMinor. NetworkSession.Find returns only sessions whose
            // properties match, so only hosts with the same value are found.
            properties[0] = MooSettings.buildMinor;
            return properties;
        }

        /// <summary>
        /// Each pass runs the pump, if there is one, and then checks the condition, sleeping 20 ms
        /// between passes. It returns false after 10000 ms, and the tests assert on that result.
        /// </summary>
        private static bool WaitFor(Func<bool> condition, Action pump = null)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < 10000)
            {
                if (pump != null) pump();
                if (condition()) return true;
                Thread.Sleep(20);
            }
            return false;
        }

        /// <summary>A peer's handshake, laid out as Packets.handshakeInit writes it.</summary>
        private static void SendHandshake(NetworkSession peer, string gamertag)
        {
            // The fields must follow the exact order and types that handshakeInit reads. The
            // packet is sent Reliable so that it is not dropped.
            PacketWriter writer = new PacketWriter();
            writer.Write((byte)Packets.PacketType.handshakeInit);
            writer.Write(MooSettings.buildMinor);
            writer.Write(gamertag);
            writer.Write(gamertag);
            writer.Write(0);
            writer.Write(true);
            writer.Write((int)MooSettings.PlayerModels.Wombat);
            writer.Write((int)MooSettings.PerkTypes.Jump);
            writer.Write(1);
            peer.LocalGamers[0].SendData(writer, SendDataOptions.Reliable);
        }

        [Fact]
        public void JoiningPlayerIsAnsweredWithPlayerInfoAndRemovedWhenItLeaves()
        {
            // The minimum is put back to 5 in the finally block, the same value MatchTests puts
            // back.
            MooSettings.numMinimumPlayers = 2;
            fixture.Run(() =>
            {
                Main.currentGameState = Main.MooGameState.inGame;
                Main.theGame = new MooGameServer();
            });
            NetworkSession peer = null;
            try
            {
                AvailableNetworkSessionCollection found = null;
                // Find is repeated until exactly one session is listed. The assignment inside the
                // lambda keeps the last result for the asserts that follow.
                Assert.True(WaitFor(() => (found = NetworkSession.Find(NetworkSessionType.SystemLink, new[] { new SignedInGamer("Joiner", PlayerIndex.One) }, BuildProperties())).Count == 1));
                // The host is the game in this process, signed in as the keyboard player "Tester".
                Assert.Equal("Tester", found[0].HostGamertag);
                peer = NetworkSession.Join(found[0]);
                SendHandshake(peer, "Joiner");

                PacketReader reader = new PacketReader();
                bool answered = false;
                // Each pass steps the game one frame, updates the peer and drains every packet
                // waiting for the joiner.
                Assert.True(WaitFor(() => answered, () =>
                {
                    fixture.Frames(1);
                    peer.Update();
                    while (peer.LocalGamers[0].IsDataAvailable)
                    {
                        NetworkGamer sender;
                        peer.LocalGamers[0].ReceiveData(reader, out sender);
                        byte[] data = reader.ReadBytes(reader.Length);
                        // The first byte gives the packet type, and the name is searched for in
                        // the packet's bytes read as UTF-8. Using |= means a later, unrelated
                        // packet cannot clear a match already seen.
                        answered |= data[0] == (byte)Packets.PacketType.playerInfo && Encoding.UTF8.GetString(data).Contains("Joiner");
                    }
                }));
                Assert.Contains(MooGame.playerDictionary.Values, p => p.name == "Joiner" && p.playerType == MooSettings.PlayerTypes.RemoteHuman);
                Assert.Contains(MooGame.currentMessages, m => m.text == "Joiner Connected!");

                // Disposing the peer's session is how the joiner leaves. Frames are stepped until
                // the game drops the player.
                peer.Dispose();
                Assert.True(WaitFor(() => !MooGame.playerDictionary.Values.Any(p => p.name == "Joiner"), () => fixture.Frames(1)));
                Assert.Contains(MooGame.currentMessages, m => m.text == "Joiner Disconnected.");
            }
            finally
            {
                // Covers a failure that happens before the peer is disposed above.
                if (peer != null) peer.Dispose();
                MooSettings.numMinimumPlayers = 5;
                fixture.LeaveMatch();
            }
        }

        [Fact]
        public void HostingWithoutAnnouncingMakesASessionThatTheBrowserDoesNotList()
        {
            // Announcing is turned off before the server is built and turned back on in the
            // finally block.
            MooSettings.boolAnnounce = false;
            fixture.Run(() =>
            {
                Main.currentGameState = Main.MooGameState.inGame;
                Main.theGame = new MooGameServer();
            });
            try
            {
                Assert.True(WaitFor(() => Main.MooConsoleSettings.session != null));
                // The session exists and is online, yet a Find with matching properties lists
                // nothing.
                Assert.False(MooGame.theMooSession.boolOffline);
                Assert.Equal(0, NetworkSession.Find(NetworkSessionType.SystemLink, new[] { new SignedInGamer("Joiner", PlayerIndex.One) }, BuildProperties()).Count);
            }
            finally
            {
                MooSettings.boolAnnounce = true;
                fixture.LeaveMatch();
            }
        }

        private static NetworkSession HostPeer(CancellationTokenSource stop)
        {
            // The session is created as "Hoster" with room for 12 gamers and no private slots.
            // Host migration is allowed so the remaining peer can take over when this host leaves.
            NetworkSession host = NetworkSession.Create(NetworkSessionType.SystemLink, new[] { new SignedInGamer("Hoster", PlayerIndex.One) }, 12, 0, BuildProperties());
            host.AllowHostMigration = true;
            // The session is pumped every 5 ms on a background task until stop is cancelled.
            // ObjectDisposedException is caught because the tests dispose the host while this loop
            // may still be running.
            Task.Run(() =>
            {
                while (!stop.IsCancellationRequested)
                {
                    try { host.Update(); } catch (ObjectDisposedException) { }
                    Thread.Sleep(5);
                }
            });
            return host;
        }

        [Fact]
        public void ServerListShowsEachHostWithItsPlayerCount()
        {
            using (CancellationTokenSource stop = new CancellationTokenSource())
            using (NetworkSession host = HostPeer(stop))
            {
                // The server list is reloaded inside Run on each poll until exactly one entry
                // appears.
                Assert.True(WaitFor(() => { fixture.Run(() => ServerList.loadServerList()); return ServerElement.elementList.Count == 1; }));

                // The entry reads as gamertag, then current gamers out of the maximum: one gamer,
                // the host alone, out of the 12 set in HostPeer.
                Assert.Equal("Hoster - 1/12", Main.MooMenu.optionsMain["browser_0"]);
                Assert.Single(ServerElement.elementList);
                // Cancelling stops the pump loop before the using blocks dispose the host.
                stop.Cancel();
            }
        }

        [Fact]
        public void RemainingPeerBecomesTheServerWhenTheHostLeaves()
        {
            using (CancellationTokenSource stop = new CancellationTokenSource())
            {
                NetworkSession host = HostPeer(stop);
                try
                {
                    Assert.True(WaitFor(() => { fixture.Run(() => ServerList.loadServerList()); return ServerElement.elementList.Count == 1; }));
                    fixture.Run(() =>
                    {
                        Main.currentGameState = Main.MooGameState.inGameConnecting;
                        // The client is created for entry 0 of the list loaded just before, which
                        // is this host.
                        Main.theGame = new MooGameClient(0);
                    });
                    Assert.False(Main.theGame.boolIsServer);
                    // A remote gamer on the host shows that the client has joined.
                    Assert.True(WaitFor(() => host.RemoteGamers.Count == 1));

                    host.Dispose();

                    // After the host leaves, migration must hand the session to this game, which
                    // then reports itself as the server, with "Tester" as the session host.
                    Assert.True(WaitFor(() => Main.theGame.boolIsServer));
                    Assert.Equal("Tester", Main.MooConsoleSettings.session.Host.Gamertag);
                }
                finally
                {
                    stop.Cancel();
                    host.Dispose();
                    fixture.LeaveMatch();
                }
            }
        }
    }
}
