/*
 * Owns the lifecycle and traffic of the XNA network session stored in
 * Main.MooConsoleSettings.session. Host creates a session, and the MooClient overloads join either
 * one picked from ServerElement.elementList or an invite; every one of these attaches the same
 * GamerLeft and HostChanged handlers. Outgoing data is whatever the shared MooMessage writer
 * holds, and ReadMessage drains incoming packets into the shared reader and passes each remote one
 * to the game. Heartbeat has to run regularly: it pumps the session, which raises the gamer
 * events, and then, on the server, removes the players that those handlers queued in ServerList.
 */
using System;
using System.Linq;
using MooXna.MooNet;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace MooXna.MooNet
{
    public class MooSession
    {
        public MooSession()
        {
        }
        
        /// <summary>
        /// Creates a session as host. All slots go to the max-gamers count; when boolAnnounce is
        /// not set, they are all private slots too, so the session is not offered to open
        /// matchmaking.
        /// </summary>
        public void Host()
        {
            int maxGamers = 0;
            int privateGamerSlots = 0;

            if (MooSettings.boolAnnounce)
            {
                maxGamers = MooSettings.numMaxPlayers;
            }
            else
            {
                maxGamers = MooSettings.numMaxPlayers;
                privateGamerSlots = MooSettings.numMaxPlayers;
            }
            NetworkSessionProperties sessionProperties = new NetworkSessionProperties();
            // Property 0 carries buildMinor, and ServerList.loadServerList searches with the same
            // value, so the browser lists only sessions that carry a matching value.
            sessionProperties[0] = MooSettings.buildMinor;

            try
            {
                // System link takes every signed-in gamer, while PlayerMatch takes only the gamers
                // signed in to Live.
                if (MooSettings.boolEnableSystemLink)
                {
                    Main.MooConsoleSettings.session = NetworkSession.Create(NetworkSessionType.SystemLink,
                        MooSettings.SignedInGamers(),
                        maxGamers,privateGamerSlots, sessionProperties);
                }
                else
                {
                    Main.MooConsoleSettings.session = NetworkSession.Create(NetworkSessionType.PlayerMatch,
                        MooSettings.SignedInLiveGamers(),
                        maxGamers, privateGamerSlots, sessionProperties);
                }
                // With migration allowed, losing the host moves hosting to another machine, and
                // session_HostChanged then recomputes boolIsServer.
                Main.MooConsoleSettings.session.AllowHostMigration = true;
                Main.MooConsoleSettings.session.AllowJoinInProgress = true;
                Main.MooConsoleSettings.session.Update();
                Main.MooConsoleSettings.session.GamerLeft += new EventHandler<GamerLeftEventArgs>(session_GamerLeft);
                Main.MooConsoleSettings.session.HostChanged += new EventHandler<HostChangedEventArgs>(session_HostChanged);
                
            }
            catch (Exception e)
            {
                // After a failed create, Broadcast, both SendMessage overloads and ReadMessage do
                // nothing for this instance.
                boolOffline = true;
                Program.debugMessage = String.Format("Went offline!! {0}",e);
            }

            Program.debugMessage = "Hosting";
        }

        public void MooClient(int ConnectID)
        {
            // ConnectID is an index into elementList; it equals the N of the "browser_N" menu key
            // that loadServerList created for that session.
            Main.MooConsoleSettings.session = NetworkSession.Join(((ServerElement)ServerElement.elementList[ConnectID]).availableSession);
            Main.MooConsoleSettings.session.Update();
            Main.MooConsoleSettings.session.GamerLeft += new EventHandler<GamerLeftEventArgs>(session_GamerLeft);
            Main.MooConsoleSettings.session.HostChanged += new EventHandler<HostChangedEventArgs>(session_HostChanged);
        }

        public void MooClient(string ConnectID)
        {
            if (MooSettings.boolInvite)
            {
                Main.MooConsoleSettings.session = NetworkSession.JoinInvited(1);
                // Cleared so the next call joins from the browser list instead of the invite.
                MooSettings.boolInvite = false;
            }
            else
            {
                // int.Parse throws FormatException when the id is not numeric.
                Main.MooConsoleSettings.session = NetworkSession.Join(((ServerElement)ServerElement.elementList[int.Parse(ConnectID)]).availableSession);
            }
            Main.MooConsoleSettings.session.Update();
            Main.MooConsoleSettings.session.GamerLeft += new EventHandler<GamerLeftEventArgs>(session_GamerLeft);
            Main.MooConsoleSettings.session.HostChanged += new EventHandler<HostChangedEventArgs>(session_HostChanged);
        }

        public static string computerName = "XBOX360Console";
        public int NumConnected
        {
            get
            {
                // Local gamers are counted as well, so a host sitting alone reads 1.
                return Main.MooConsoleSettings.session.RemoteGamers.Count + Main.MooConsoleSettings.session.LocalGamers.Count;
            }
        }

        /// <summary>
        /// Works out by gamertag whether any local gamer is the new host. For example, if the host
        /// is now "A" and a local gamer is "A", this machine becomes the server.
        /// </summary>
        void session_HostChanged(object sender, HostChangedEventArgs e)
        {
            bool isLocalHost = false;
            foreach (NetworkGamer localGamer in Main.MooConsoleSettings.session.LocalGamers)
            {
                if (Main.MooConsoleSettings.session.Host.Gamertag == localGamer.Gamertag)
                {
                    isLocalHost = true;
                }
            }

            Main.theGame.boolIsServer = isLocalHost;
            if (Main.theGame.boolIsServer)
            {
                // The new server queues the previous host's gamertag, so the next Heartbeat
                // removes that host's players and announces the removal.
                ServerList.nukeGamerTagQueue.AddLast(e.OldHost.Gamertag);
            }
        }

        void session_GamerLeft(object sender, GamerLeftEventArgs e)
        {
            // Only the server queues removals; clients change nothing here.
            if (Main.theGame.boolIsServer)
            {
                ServerList.nukeGamerTagQueue.AddLast(e.Gamer.Gamertag);
            }
        }

        /// <summary>
        /// Only a failed Host sets this flag.
        /// </summary>
        public bool boolOffline = false;
        /// <summary>
        /// Sends the shared writer's bytes to every gamer in the session; nothing is sent when the
        /// writer is empty or the session went offline.
        /// </summary>
        public void Broadcast(MooMessage thePacket, NetworkObject.MooChannel channel)
        {
            if (MooMessage.pWriter.Length != 0 && boolOffline == false)
            {
                // A live session with no local gamers means the profile signed out: all four
                // profiles lose their controller, the game returns to press-start, the game thread
                // is stopped, and nothing is sent.
                if (Main.MooConsoleSettings.session != null && Main.MooConsoleSettings.session.LocalGamers.Count == 0)
                {
                    Main.MooMenu.popError("The main profile signed out!");
                    Main.boolPauseMenu = false;
                    MooSettings.MooProfiles[0].MooControlIndex = MooSettings.ControllerOptions.None;
                    MooSettings.MooProfiles[1].MooControlIndex = MooSettings.ControllerOptions.None;
                    MooSettings.MooProfiles[2].MooControlIndex = MooSettings.ControllerOptions.None;
                    MooSettings.MooProfiles[3].MooControlIndex = MooSettings.ControllerOptions.None;

                    Main.currentGameState = Main.MooGameState.pressStart;
                    if (Main.theGame != null)
                    {
                        Main.theGame.killThread("Intentional");
                    }
                    return;
                }
                else
                {
                    try
                    {
                        // Always sends through the first local gamer, whichever local player
                        // produced the data.
                        Main.MooConsoleSettings.session.LocalGamers[0].SendData(MooMessage.pWriter, MooMessage.getPriority(channel));
                        return;
                    }
                    catch (Exception e)
                    {
                        Program.debugMessage = e.ToString();
                    }
                }
            }
        }
        public void SendMessageToHost(MooMessage thePacket, NetworkObject.MooChannel channel)
        {
            if (MooMessage.pWriter.Length != 0)
            {
                try
                {
                    // Addressed to the session host only.
                    Main.MooConsoleSettings.session.LocalGamers[0].SendData(MooMessage.pWriter, MooMessage.getPriority(channel), Main.MooConsoleSettings.session.Host);
                }
                catch (Exception e)
                {
                    Program.debugMessage = e.ToString();

                }
            }
        }

        public void SendMessage(MooMessage thePacket, MooMessage senderMSG, NetworkObject.MooChannel channel)
        {
            if (MooMessage.pWriter.Length != 0 && boolOffline == false)
            {
                try
                {
                    // Replies to the owner of senderMSG, which is the gamer a received message
                    // came from.
                    Main.MooConsoleSettings.session.LocalGamers[0].SendData(MooMessage.pWriter, MooMessage.getPriority(channel), senderMSG.owner);
                }
                catch (Exception e)
                {
                    Program.debugMessage = e.ToString();

                }
            }
        }

        public void SendMessage(MooMessage thePacket, NetworkGamer destination, NetworkObject.MooChannel channel)
        {
            if (MooMessage.pWriter.Length != 0 && boolOffline == false)
            {
                try
                {
                    Main.MooConsoleSettings.session.LocalGamers[0].SendData(MooMessage.pWriter, MooMessage.getPriority(channel), destination);
                }
                catch (Exception e)
                {
                    Program.debugMessage = e.ToString();
                }
            }
        }

        /// <summary>
        /// Drains every pending packet for every local gamer and returns true when at least one
        /// came from a remote gamer.
        /// </summary>
        public bool ReadMessage()
        {
            bool handledRemotePacket = false;
            if (boolOffline == false)
            {
                foreach (LocalNetworkGamer localGamer in Main.MooConsoleSettings.session.LocalGamers)
                {
                    while (localGamer.IsDataAvailable)
                    {
                        NetworkGamer sender;
                        // Overwrites the shared reader, so any earlier MooMessage now reads this
                        // packet instead.
                        localGamer.ReceiveData(MooMessage.pReader, out sender);

                        // The sender is null when that gamer has already left the session.
                        if (sender != null && !sender.IsLocal)
                        {
                            // Packets from local senders are still received here but skipped, so
                            // only remote data reaches the game.
                            handledRemotePacket = true;
                            // handlePacket must finish reading before the loop's next ReceiveData
                            // replaces the reader's contents.
                            Main.theGame.handlePacket(new MooMessage(sender));

                            Packets.bindAll();
                        }
                    }
                }
            }
            return handledRemotePacket;

        }

        /// <summary>
        /// Afterward the session is null; Broadcast and Heartbeat check for that, while the other
        /// members use it directly.
        /// </summary>
        public void Shutdown(string reason)
        {
            Main.MooConsoleSettings.session.Dispose();
            Main.MooConsoleSettings.session = null;
        }

        public void Heartbeat()
        {
            lock (Program.lockNetworkObject)
            {
                // The session update and the stats read happen under Program.lockNetworkObject,
                // and boolLockNetworkObject stays raised for that span.
                Program.boolLockNetworkObject = true;
                if (Main.MooConsoleSettings.session != null)
                {
                    MooGame.networkStatus = String.Format("Recieved byte\\sec: {0}\nSent byte\\sec: {1}",
                        Main.MooConsoleSettings.session.BytesPerSecondReceived, Main.MooConsoleSettings.session.BytesPerSecondSent);
                    // Update raises GamerLeft and HostChanged, which fill nukeGamerTagQueue before
                    // the server step below processes it.
                    Main.MooConsoleSettings.session.Update();
                }
                Program.boolLockNetworkObject = false;
            }

            if (Main.theGame != null)
            {
                if (Main.theGame.boolIsServer)
                {
                    // Runs outside the network lock, once per heartbeat, on the server only.
                    ServerList.removePlayersForEndpoint();
                }
            }
        }

        public string RemoteServer
        {
            get
            {
                return Main.MooConsoleSettings.session.Host.Gamertag;
            }
        }
    }
}
