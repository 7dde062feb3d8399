/*
 * Runs the session browser and the server-side cleanup of departed gamers. loadServerList drops
 * any current session, searches for sessions that carry the same build value, rebuilds the
 * "browser_N" menu entries and fills ServerElement.elementList in the same order, so a menu index
 * picks the matching session. MooSession's GamerLeft and HostChanged handlers queue gamertags that
 * removePlayersForEndpoint processes during Heartbeat, removing the matching players and
 * announcing each removal to everyone.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using MooXna.MooNet;
using Microsoft.Xna.Framework.Content;
using System.Collections;


namespace MooXna.MooNet
{
    static class ServerList
    {
        /// <summary>
        /// Kept so the next search can dispose of the previous results first.
        /// </summary>
        private static AvailableNetworkSessionCollection availableSessions;

        public static void ping()
        {
        }

        /// <summary>
        /// Filled by MooSession's event handlers and emptied at the end of
        /// removePlayersForEndpoint, so each call handles the whole backlog.
        /// </summary>
        public static LinkedList<string> nukeGamerTagQueue = new LinkedList<string>();
        public static void removePlayersForEndpoint()
        {
            ArrayList arrayToRemove;
            ArrayList arrayNamesToRemove;
            foreach (string nukeGamerTag in nukeGamerTagQueue)
            {
                arrayToRemove = new ArrayList();
                arrayNamesToRemove = new ArrayList();
                Program.boolChangingPlayers = true;
                lock (Program.lockPlayers)
                {
                    // IDs are collected first and removed afterward, because a Dictionary cannot
                    // be changed while it is being enumerated.
                    foreach (KeyValuePair<int, Player> playerKVP in MooGame.playerDictionary)
                    {
                        if (playerKVP.Value.playerType != MooSettings.PlayerTypes.LocalHuman)
                        {
                            // Local humans are never matched. A player matches on an exact name,
                            // on a name equal to the tag once " (2)", " (3)" or " (4)" is removed,
                            // or on its localhost field; for tag "Bob", "Bob (3)" matches.
                            if (playerKVP.Value.name == nukeGamerTag || playerKVP.Value.name.Replace(" (2)", "") == nukeGamerTag || playerKVP.Value.name.Replace(" (3)", "") == nukeGamerTag || playerKVP.Value.name.Replace(" (4)", "") == nukeGamerTag || playerKVP.Value.localhost == nukeGamerTag)
                            {
                                arrayToRemove.Add(playerKVP.Value.playerID);
                                arrayNamesToRemove.Add(playerKVP.Value.name);
                            }
                        }
                    }
                    if (arrayToRemove.Count > 0)
                    {
                        for (int i = 0; i < arrayToRemove.Count; i++)
                        {
                            MooGame.playerDictionary.Remove((int)arrayToRemove[i]);
                        }
                    }
                }
                Program.boolChangingPlayers = false;
                // Announcements happen after the lock is released, using the names stored in step
                // with the IDs.
                if (arrayToRemove.Count > 0)
                {
                    for (int i = 0; i < arrayToRemove.Count; i++)
                    {
                        removeAndAnnounce((int)arrayToRemove[i], (string)arrayNamesToRemove[i]);
                    }
                }
            }
            nukeGamerTagQueue.Clear();
        }

        public static void removeAndAnnounce(int playerID, string playerName)
        {
            MooGame.WriteInGameConsole(MooGame.GameMessage.MessageType.Status, playerName + " Disconnected.");

            // Both messages go out unreliably, so a client may miss either of them.
            Main.theGame.broadcastPacket(Packets.gameMessageBroadcast.Encode(playerName + " Disconnected.", MooGame.GameMessage.MessageType.Status), NetworkObject.MooChannel.Unreliable);

            Main.theGame.broadcastPacket(Packets.serverInfo.Encode(), NetworkObject.MooChannel.Unreliable);
        }

        public static void sendHello(bool newGame)
        {
        }

        public static void sendLogin()
        {
        }

        public static void sendPassword()
        {
        }

        public static void sendNewAccount()
        {
        }

        public static void checkVersion()
        {

        }

        public static void initializeWindowsFirewall()
        {
        }

        public static void initializeFirewall()
        {
        }

        public static void loadServerList()
        {
            // Browsing first leaves any joined or hosted session.
            if (Main.MooConsoleSettings.session != null)
            {
                Main.MooConsoleSettings.session.Dispose();
                Main.MooConsoleSettings.session = null;
            }
            if (availableSessions != null)
            {
                availableSessions.Dispose();
                availableSessions = null;
            }
            NetworkSessionProperties filterSettings = new NetworkSessionProperties();
            // Matches the property 0 that MooSession.Host sets, so only sessions with the same
            // buildMinor are found.
            filterSettings[0] = MooSettings.buildMinor;
            ArrayList myElements = new ArrayList();
            foreach (string myElement in Main.MooMenu.optionsMain.Keys)
            {

                // Removes the old "browser_" entries but keeps "browser_back" and "browser_local".
                if (myElement.Split('_')[0] == "browser")
                {
                    if (myElement.Split('_')[1] != "back")
                    {
                        if (myElement.Split('_')[1] != "local")
                        {
                            myElements.Add(myElement);
                        }
                    }
                }
            }
            ServerElement.clear();
            // A separate pass, because removing keys while enumerating Keys would throw.
            foreach (string myRemovable in myElements)
            {
                Main.MooMenu.optionsMain.Remove(myRemovable);
            }
            if (MooSettings.boolEnableSystemLink)
            {
                availableSessions = NetworkSession.Find(NetworkSessionType.SystemLink,
                        MooSettings.SignedInGamers(), filterSettings);
            }
            else
            {
                availableSessions = NetworkSession.Find(NetworkSessionType.PlayerMatch,
                        MooSettings.SignedInLiveGamers(), filterSettings);
            }

            foreach (AvailableNetworkSession TempSess in availableSessions)
            {
                // The key index equals the element's future position in elementList. For example,
                // 2 current gamers and 3 open public slots show as "Host - 2/5".
                Main.MooMenu.optionsMain.Add("browser_" + ServerElement.elementList.Count.ToString(), string.Format("{0} - {1}/{2}",TempSess.HostGamertag,TempSess.CurrentGamerCount,TempSess.OpenPublicGamerSlots+TempSess.CurrentGamerCount));

                // The build string is always "0.0" here.
                ServerElement.add(TempSess, TempSess.HostGamertag, TempSess.CurrentGamerCount, "0.0");
            }
        }
    }
}
