/*
 * Runs one networked match on both server and client, sharing its state through static fields: the
 * player dictionary, a shadow copy of it, the vehicle list and the console messages, each guarded
 * by its own lock. Each frame, UpdateLogic updates every entity and ages the messages. On the
 * server it then adds or removes bots, hands out teams, decides rounds and broadcasts changes on
 * timers; on a client it sends only local players' and their vehicles' positions. A listener
 * thread passes each incoming packet to handlePacket, which fills Packets.currentPacket, a static
 * Bind or a per-entity cache that later updates read. Draw gives each local player a viewport and
 * then overlays the messages and scoreboard; wherever both locks are taken, lockPlayers comes
 * before lockWritePackets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MooXna.MooNet;

namespace MooXna
{
    /// <summary>
    /// Base of MooGameServer and MooGameClient: runs the match (players, vehicles, pickups,
    /// bots, round rules and network sends), handles the packets that arrive and draws the match.
    /// </summary>
    public abstract class MooGame
    {
        /// <summary>
        /// One line of the in-game console; its age grows in seconds until it drops off.
        /// </summary>
        public class GameMessage
        {
            /// <summary>
            /// Draw picks the line colour from this: Obituary is orange-red, ChatMessage light blue
            /// and Status white.
            /// </summary>
            public enum MessageType { Status, ChatMessage, Obituary };
            public MessageType type;
            public string text;
            /// <summary>
            /// Seconds since the message was written; UpdateLogic adds each step's elapsed time and
            /// removes the message once this passes messageLifetime.
            /// </summary>
            public double age;
        }

        /// <summary>
        /// A timing shown by the debug overlay, written by the thread that measures it.
        /// </summary>
        public class Timing
        {
            /// <summary>
            /// Draw shows this in the debug overlay with one decimal and an "ms" unit, and reads it
            /// without a lock.
            /// </summary>
            public double value;
        }

        /// <summary>
        /// WriteInGameConsole drops the oldest lines once the list holds more than this many.
        /// </summary>
        public const int maxMessages = 6;
        /// <summary>
        /// In seconds, compared against GameMessage.age.
        /// </summary>
        public const double messageLifetime = 15;

        /// <summary>
        /// Keyed by playerID and guarded by Program.lockPlayers; it is static, so every game
        /// instance shares it, and the constructor empties it.
        /// </summary>
        public static Dictionary<int, Player> playerDictionary = new Dictionary<int, Player>();
        /// <summary>
        /// RunThreadShadow replaces this reference rather than editing it, so a reader that takes
        /// the reference under lockShadowDict keeps a dictionary that never changes under it. The
        /// Player objects are the same ones held in playerDictionary.
        /// </summary>
        public static Dictionary<int, Player> playerShadowDictionary = new Dictionary<int, Player>();
        /// <summary>
        /// A vehicle's index in this list is its id in vehicle packets; code locks the list itself
        /// before touching it.
        /// </summary>
        public static ArrayList vehicles = new ArrayList();
        public static MooSession theMooSession;
        public static bool boolDebugInfo = false;
        public static string networkStatus = "";
        public static string statusOnlineVisibility = "";
        /// <summary>
        /// Milliseconds since the server last sent positions and status; sendServerUpdates compares
        /// it with loopRefreshThreshold.
        /// </summary>
        public static double elapsedServerUpdateMS = 0;
        /// <summary>
        /// The constructor starts this at MooSettings.delayPositionSend.
        /// </summary>
        public static double loopRefreshThreshold = 0;
        /// <summary>
        /// Guarded by locking the list itself; other code reads it through currentMessages.
        /// </summary>
        private static List<GameMessage> messages = new List<GameMessage>();

        /// <summary>
        /// boolTimerStarted is true while the Hippietitis round countdown runs; Reset clears it.
        /// </summary>
        public bool boolIsServer, boolClientPrediction, boolTimerStarted;
        /// <summary>
        /// delayNewRound holds the seconds left in a Hippietitis round and delayNewGame the seconds
        /// left before the server leaves the decided state. elapsedSceneUpdateMS counts
        /// milliseconds since the last full scene broadcast, and setting it to delaySceneRefresh
        /// forces that broadcast on the next send.
        /// </summary>
        public double delayNewRound, delayNewGame, elapsedSceneUpdateMS;
        public MooSettings.GameTypes gameType;
        public Level currentLevel;
        public int nextPlayerID, numberOfLocalPlayers;
        /// <summary>
        /// One slot per Team value, indexed by casting the team to int, so the enum values must run
        /// from 0 without gaps.
        /// </summary>
        public int[] teamScore = new int[Enum.GetValues(typeof(MooSettings.Team)).Length];
        public Timing costDrawTime = new Timing(), receiveThreadElapsed = new Timing(), costHeartbeatRun = new Timing();

        /// <summary>
        /// stopThreads waits on these three.
        /// </summary>
        protected Thread theThread, threadShadow, theListenThread;
        /// <summary>
        /// Volatile, so the loops on other threads see the value stopThreads writes.
        /// </summary>
        protected volatile bool boolStopping = false;
        private double elapsedClientSendMS = 0;
        /// <summary>
        /// MinValue lets the first request go out at once.
        /// </summary>
        private DateTime lastServerInfoRequest = DateTime.MinValue;
        /// <summary>
        /// Set once the decided state has been seen, so a client runs updateCheevos once per round;
        /// Reset and the constructor clear it.
        /// </summary>
        private bool boolRoundDecided = false;

        protected MooGame()
        {
            // The threads that derived constructors start reach Main.theGame at once.
            Main.theGame = this;
            // Emptied in place under the lock, because the dictionary is static and other threads
            // may already hold this same object.
            lock (Program.lockPlayers)
            {
                playerDictionary.Clear();
            }
            lock (Program.lockShadowDict)
            {
                // Given a new dictionary rather than cleared, since a reader may still hold the
                // old reference.
                playerShadowDictionary = new Dictionary<int, Player>();
            }
            lock (messages)
            {
                messages.Clear();
            }
            foreach (MooProfile profile in MooSettings.MooProfiles)
            {
                // -1 marks a profile with no player in the match; Draw skips such profiles.
                profile.localPlayerID = -1;
            }
            numberOfLocalPlayers = 0;
            theMooSession = null;
            loopRefreshThreshold = MooSettings.delayPositionSend;
            // Kept across games once created.
            if (Main.snippy == null)
            {
                Main.snippy = new Snippy();
            }
        }

        /// <summary>
        /// True while the game state is one the listener loops run in.
        /// </summary>
        public static bool boolInGameState
        {
            get
            {
                // Read once, so all five comparisons test the same value even if another thread
                // changes the state.
                Main.MooGameState s = Main.currentGameState;
                return s == Main.MooGameState.inGame || s == Main.MooGameState.inGameConnecting || s == Main.MooGameState.inGameDecided || s == Main.MooGameState.inGamePaused || s == Main.MooGameState.inLobby;
            }
        }

        public static Color teamColor(MooSettings.Team team)
        {
            // The team's name starts with its colour: Red_Team is red. Teams without one are white.
            System.Reflection.PropertyInfo colorProperty = typeof(Color).GetProperty(team.ToString().Split('_')[0]);
            // The type check keeps out properties that match the name but are not colours, such as
            // the byte property R. A team like Moo_Team gives "Moo", which Color lacks, so the
            // method returns white.
            if (colorProperty != null && colorProperty.PropertyType == typeof(Color))
            {
                // The colour properties are static, so the target passed is null.
                return (Color)colorProperty.GetValue(null);
            }
            return Color.White;
        }

        /// <summary>
        /// Adds a line of age 0 from any thread under the list's lock, then trims from the front,
        /// so with six lines already present the oldest is dropped.
        /// </summary>
        public static void WriteInGameConsole(GameMessage.MessageType type, string text)
        {
            lock (messages)
            {
                messages.Add(new GameMessage { type = type, text = text, age = 0 });
                while (messages.Count > maxMessages)
                {
                    messages.RemoveAt(0);
                }
            }
        }

        public static List<GameMessage> currentMessages
        {
            // A copy taken under the lock lets the caller loop without holding it; the GameMessage
            // objects are shared, so their ages keep changing.
            get { lock (messages) { return new List<GameMessage>(messages); } }
        }

        /// <summary>
        /// "Palette:Map" of the selected level; the index wraps inside the list for the game type.
        /// </summary>
        public string getLevel()
        {
            string[] levels = (gameType == MooSettings.GameTypes.Coop) ? Main.listSinglePlayerLevels : Main.listMultiPlayerLevels;
            // The double modulo keeps the index non-negative: with 5 levels, selectedMap -1 gives
            // -1 % 5 = -1, then (-1 + 5) % 5 = 4. An empty list makes the modulo throw
            // DivideByZeroException.
            return levels[((MooSettings.selectedMap % levels.Length) + levels.Length) % levels.Length];
        }

        /// <summary>
        /// Starts the next round: the server loads the next level first, then every peer clears
        /// the scores and resets its players; the server then hands out teams again.
        /// </summary>
        public void Reset()
        {
            // Only the server picks the level; a client keeps the currentLevel it already has.
            if (boolIsServer)
            {
                gameType = MooSettings.gameType;
                // Splits "Palette:Map" at the colon; a name without a colon makes index 1 throw.
                currentLevel = new Level(getLevel().Split(':')[0], getLevel().Split(':')[1]);
            }
            Array.Clear(teamScore, 0, teamScore.Length);
            boolTimerStarted = false;
            delayNewRound = 0;
            // Cleared so that a client runs updateCheevos again when the next round is decided.
            boolRoundDecided = false;
            lock (Program.lockPlayers)
            {
                foreach (Player player in playerDictionary.Values)
                {
                    player.Reset();
                }
                if (boolIsServer)
                {
                    // The server hands a fresh list to assignTeams; players keep any team the
                    // current mode allows.
                    assignTeams(new List<Player>(playerDictionary.Values));
                }
            }
        }

        /// <summary>
        /// Gives every player without a team one, as the game type asks: Team_Deathmatch fills the
        /// smaller of the two teams, Hippietitis infects one random player when nobody is infected
        /// and puts the rest on the Moo team, and other modes leave everyone without a team.
        /// </summary>
        public void assignTeams(List<Player> players)
        {
            // Checked before the loop, so at most one player is infected per call.
            bool boolInfected = players.Exists(p => p.team == MooSettings.Team.Hippie_Infected);
            if (gameType == MooSettings.GameTypes.Hippietitis && !boolInfected && players.Count > 0)
            {
                // The Count guard matters because players[0] of an empty list would throw.
                players[Main.randomizer.Next(players.Count)].team = MooSettings.Team.Hippie_Infected;
            }
            foreach (Player player in players)
            {
                MooSettings.Team oldTeam = player.team;
                if (gameType == MooSettings.GameTypes.Team_Deathmatch)
                {
                    // Only players on neither team are moved; those already on teamOne or teamTwo
                    // stay.
                    if (player.team != MooSettings.teamOne && player.team != MooSettings.teamTwo)
                    {
                        // Counts are taken again for each player, so new players alternate. Three
                        // unassigned players with teams at 0–0 go to teamOne, then (1–0) teamTwo,
                        // then (1–1) teamOne; ties favour teamOne.
                        int countOne = players.FindAll(p => p.team == MooSettings.teamOne).Count;
                        int countTwo = players.FindAll(p => p.team == MooSettings.teamTwo).Count;
                        player.team = (countOne <= countTwo) ? MooSettings.teamOne : MooSettings.teamTwo;
                    }
                }
                else if (gameType == MooSettings.GameTypes.Hippietitis)
                {
                    // Everyone who is not infected, including players on None or a deathmatch
                    // team, joins Moo_Team.
                    if (player.team != MooSettings.Team.Hippie_Infected)
                    {
                        player.team = MooSettings.Team.Moo_Team;
                    }
                }
                else
                {
                    // Every other mode clears the team on each call.
                    player.team = MooSettings.Team.None;
                }
                if (player.team != oldTeam)
                {
                    // This flag makes the next sendServerUpdates broadcast the player's status.
                    player.boolStatusChangedSinceUpdate = true;
                }
            }
        }

        /// <summary>
        /// The text that decides the round for the current game type, or null while it goes on.
        /// </summary>
        public string roundResult(List<Player> players)
        {
            switch (gameType)
            {
                case MooSettings.GameTypes.Team_Deathmatch:
                    // The round ends when either team reaches the limit; with a limit of 10 and
                    // scores of 10 to 10, the >= below names teamOne the winner.
                    if (teamScore[(int)MooSettings.teamOne] >= MooSettings.scoreLimitTeam || teamScore[(int)MooSettings.teamTwo] >= MooSettings.scoreLimitTeam)
                    {
                        MooSettings.Team winner = teamScore[(int)MooSettings.teamOne] >= teamScore[(int)MooSettings.teamTwo] ? MooSettings.teamOne : MooSettings.teamTwo;
                        // The underscore becomes a space, so Red_Team yields "Red Team wins!".
                        return winner.ToString().Replace('_', ' ') + " wins!";
                    }
                    return null;
                case MooSettings.GameTypes.Hippietitis:
                    // An empty list never counts as everyone infected.
                    if (players.Count > 0 && !players.Exists(p => p.team == MooSettings.Team.Moo_Team))
                    {
                        return "The hippies infected everyone!";
                    }
                    // The Moo team wins only after the countdown has started and run out;
                    // delayNewRound may be slightly below zero by then.
                    if (boolTimerStarted && delayNewRound <= 0)
                    {
                        return "The Moo Team outlasted the hippies!";
                    }
                    return null;
                default:
                    // The first player in list order who has reached scoreLimit wins. UpdateLogic
                    // passes dictionary order, while Draw passes players sorted by score, highest
                    // first.
                    foreach (Player player in players)
                    {
                        if (player.score >= MooSettings.scoreLimit)
                        {
                            return player.name + " wins!";
                        }
                    }
                    return null;
            }
        }

        /// <summary>
        /// Server only: decides the round, tells every peer and hands out the win.
        /// </summary>
        private void endRound(string result, List<Player> players)
        {
            // Moving to inGameDecided makes UpdateLogic count delayNewGame down and stops
            // updateServerRules from deciding the round again.
            Main.currentGameState = Main.MooGameState.inGameDecided;
            broadcastLocked(Packets.serverState.Encode);
            // The server writes its own console line, since handlePacket only sees packets from
            // other machines.
            WriteInGameConsole(GameMessage.MessageType.Status, result);
            lock (Program.lockWritePackets)
            {
                broadcastPacket(Packets.gameMessageBroadcast.Encode(result, GameMessage.MessageType.Status));
            }
            lock (Program.lockPlayers)
            {
                // In team modes, each member of the winning team who is still in playerDictionary
                // gets the win points and a stat.
                if (gameType == MooSettings.GameTypes.Team_Deathmatch || gameType == MooSettings.GameTypes.Hippietitis)
                {
                    MooSettings.Team winner;
                    if (gameType == MooSettings.GameTypes.Team_Deathmatch)
                        winner = teamScore[(int)MooSettings.teamOne] >= teamScore[(int)MooSettings.teamTwo] ? MooSettings.teamOne : MooSettings.teamTwo;
                    else
                        winner = players.Exists(p => p.team == MooSettings.Team.Moo_Team) ? MooSettings.Team.Moo_Team : MooSettings.Team.Hippie_Infected;
                    // teamOne and Moo_Team score as T1Win; every other winning team scores as
                    // T2Win.
                    MooSettings.killType winType = (winner == MooSettings.teamOne || winner == MooSettings.Team.Moo_Team) ? MooSettings.killType.T1Win : MooSettings.killType.T2Win;
                    foreach (Player player in players)
                    {
                        if (player.team == winner && playerDictionary.ContainsKey(player.playerID))
                        {
                            player.bumpScore(MooSettings.getPoints(winType));
                            MooSettings.Stat.publishStat(player.playerID, gameType == MooSettings.GameTypes.Team_Deathmatch ? MooSettings.StatType.teamWins : MooSettings.StatType.survivedHippieGames, 1);
                        }
                    }
                }
                else
                {
                    // In other modes only the top scorer gets a Wins stat; with a tied score the
                    // strict > keeps the player found first.
                    Player best = null;
                    foreach (Player player in players)
                    {
                        if (best == null || player.score > best.score)
                            best = player;
                    }
                    if (best != null)
                    {
                        MooSettings.Stat.publishStat(best.playerID, MooSettings.StatType.Wins, 1);
                    }
                }
            }
            // The server updates cheevos here; a client does so in UpdateLogic when it first sees
            // the decided state.
            MooSettings.Cheevo.updateCheevos();
        }

        /// <summary>
        /// Takes the encoder rather than a packet, so the packet is built while lockWritePackets is
        /// held.
        /// </summary>
        private void broadcastLocked(Func<MooMessage> encode)
        {
            lock (Program.lockWritePackets)
            {
                broadcastPacket(encode());
            }
        }

        /// <summary>
        /// Keeps a shadow copy of the players for drawing and the session's per-gamer data, and
        /// asks a host for its state until a client is connected.
        /// </summary>
        public void RunThreadShadow()
        {
            DateTime lastHandshake = DateTime.MinValue;
            // Ends when the game leaves the in-game states or stopThreads sets boolStopping.
            while (boolInGameState && !boolStopping)
            {
                Dictionary<int, Player> shadow;
                lock (Program.lockPlayers)
                {
                    // The copy is made under lockPlayers and then published under lockShadowDict,
                    // so the two locks are never held together here.
                    shadow = new Dictionary<int, Player>(playerDictionary);
                }
                lock (Program.lockShadowDict)
                {
                    playerShadowDictionary = shadow;
                }
                Main.MooConsoleSettings.updateShadowConsolePrefs();

                // While still connecting or without a level, it keeps asking for server info;
                // requestServerInfo limits this to once a second and does nothing on the server.
                if (theMooSession != null && (Main.currentGameState == Main.MooGameState.inGameConnecting || currentLevel == null))
                {
                    requestServerInfo();
                }
                else if (!boolIsServer && theMooSession != null && DateTime.Now.Subtract(lastHandshake).TotalMilliseconds >= 1000)
                {
                    lastHandshake = DateTime.Now;
                    ((MooGameClient)this).sendHandshake();
                }
                // Repeats about every 150 ms.
                Thread.Sleep(150);
            }
        }

        /// <summary>
        /// Asks the listener and shadow loops to end and waits briefly for them, skipping the
        /// calling thread; the session can then be shut down safely.
        /// </summary>
        protected void stopThreads()
        {
            // Set first, so each loop fails its while test on its next pass.
            boolStopping = true;
            foreach (Thread t in new Thread[] { theThread, theListenThread, threadShadow })
            {
                // Skips the calling thread, which could not finish while waiting on itself, and
                // threads that never started or have already ended.
                if (t != null && t != Thread.CurrentThread && t.IsAlive)
                {
                    // Waits up to a second per thread, three at most in all; a thread still
                    // running after that is left as it is.
                    t.Join(1000);
                }
            }
        }

        /// <summary>
        /// Sends to every other peer, on the unreliable channel unless a channel is given.
        /// </summary>
        public abstract void broadcastPacket(MooMessage thePacket, NetworkObject.MooChannel tempChannel = NetworkObject.MooChannel.Unreliable);
        public abstract void killThread(string reason);

        /// <summary>
        /// Replies to the sender of senderMSG only. A client that became host after a migration
        /// answers through this.
        /// </summary>
        public virtual void sendPacketToClient(MooMessage thePacket, MooMessage senderMSG, NetworkObject.MooChannel tempChannel)
        {
            // Session use is serialized by lockNetworkObject; with no session the packet is
            // dropped without error.
            lock (Program.lockNetworkObject)
            {
                if (theMooSession != null)
                {
                    theMooSession.SendMessage(thePacket, senderMSG, tempChannel);
                }
            }
        }

        /// <summary>
        /// Runs on the listener thread for every packet from another machine. The packet is read
        /// whole here; what binds later goes to Packets.currentPacket or the entity's cache.
        /// </summary>
        public void handlePacket(MooMessage m)
        {
            // Rewinds the read pointer so ReadType reads the first field whatever was read before.
            m.ResetReadPointerNoBump();
            Packets.PacketType type = m.ReadType();
            // The server handles only ping, requestServerInfo and handshakeInit in its own switch;
            // anything else falls through to the shared switch below.
            if (boolIsServer)
            {
                switch (type)
                {
                    case Packets.PacketType.ping:
                        Packets.ping.Bind(m);
                        return;
                    case Packets.PacketType.requestServerInfo:
                        // Players before packets, the order that sendServerUpdates takes.
                        lock (Program.lockPlayers)
                        lock (Program.lockWritePackets)
                        {
                            // Locks are taken in the same order as sendServerUpdates, and the
                            // answer goes only to the peer that asked.
                            sendPacketToClient(Packets.serverInfo.Encode(), m, NetworkObject.MooChannel.Unreliable);
                        }
                        // Forces a full scene broadcast on the next send, so the new peer also
                        // receives the players, scores, pickups and vehicles.
                        elapsedSceneUpdateMS = MooSettings.delaySceneRefresh;
                        return;
                    case Packets.PacketType.handshakeInit:
                        // Packets.currentPacket holds one packet, so a second one that arrives
                        // before it is consumed replaces the first.
                        Packets.currentPacket = new Packets.handshakeInit(m);
                        return;
                }
            }
            else
            {
                switch (type)
                {
                    case Packets.PacketType.serverInfo:
                        // A client answers server info with a handshake at once.
                        Packets.currentPacket = new Packets.serverInfo(m);
                        ((MooGameClient)this).sendHandshake();
                        return;
                    case Packets.PacketType.problemHandshake:
                        Packets.currentPacket = new Packets.problemHandshake(m);
                        return;
                    case Packets.PacketType.playerInfo:
                        Packets.currentPacket = new Packets.playerInfo(m);
                        return;
                    case Packets.PacketType.playerStat:
                        Packets.currentPacket = new Packets.playerStat(m);
                        return;
                    case Packets.PacketType.playerVibrate:
                        Packets.currentPacket = new Packets.playerVibrate(m);
                        return;
                    case Packets.PacketType.bulletBroadcast:
                        Packets.currentPacket = new Packets.bulletBroadcast(m);
                        return;
                    case Packets.PacketType.serverState:
                        Packets.serverState.Bind(m);
                        return;
                    case Packets.PacketType.teamScore:
                        Packets.teamScore.Bind(m);
                        return;
                    case Packets.PacketType.specialEffect:
                        Packets.specialEffect.Bind(m);
                        return;
                    case Packets.PacketType.specialEffectMoving:
                        Packets.specialEffectMoving.Bind(m);
                        return;
                    case Packets.PacketType.gameMessageBroadcast:
                        Packets.gameMessageBroadcast.Bind(m);
                        return;
                    case Packets.PacketType.pickupPosition:
                        Packets.pickupPosition.Bind(m);
                        return;
                    case Packets.PacketType.hazardPosition:
                        Packets.hazardPosition.Bind(m);
                        return;
                    case Packets.PacketType.playerStatus:
                        // The player id follows the type field; the packet waits in that player's
                        // cache.
                        cachePlayerPacket(m, m.ReadInt(), player => player.cachedStatusPacket);
                        return;
                    case Packets.PacketType.positionBump:
                        cachePlayerPacket(m, m.ReadInt(), player => player.cachedPositionBumpPacket);
                        return;
                    case Packets.PacketType.vehicleStatus:
                        // The vehicle status id is read as an int.
                        cacheVehiclePacket(m, m.ReadInt(), vehicle => vehicle.cachedStatusPacket);
                        return;
                }
            }
            // Packet types that both roles accept.
            switch (type)
            {
                case Packets.PacketType.playerPreferences:
                    Packets.currentPacket = new Packets.playerPreferences(m);
                    return;
                case Packets.PacketType.chatMessageBroadcast:
                    Packets.currentPacket = new Packets.chatMessageBroadcast(m);
                    return;
                case Packets.PacketType.playerPosition:
                    cachePlayerPacket(m, m.ReadInt(), player => player.cachedPositionPacket);
                    return;
                case Packets.PacketType.vehiclePosition:
                    // Vehicle positions carry the index as a byte, so they can address only
                    // vehicles 0 to 255.
                    cacheVehiclePacket(m, m.ReadByte(), vehicle => vehicle.cachedPositionPacket);
                    return;
            }
            // Any type not matched is recorded in the debug message; on the server this includes
            // client-only types such as playerStatus.
            Program.debugMessage = String.Format("Dropped packet {0} from {1}", type, m.SenderGamertag);
        }

        /// <summary>
        /// Hands the packet to the cache that the player's next Update binds; an unknown id asks
        /// the host again.
        /// </summary>
        private void cachePlayerPacket(MooMessage m, int id, Func<Player, Packets.InstancePacket> cache)
        {
            // Nests lockCachePacket inside lockPlayers, so the player cannot be removed while its
            // cache is written.
            lock (Program.lockPlayers)
            {
                if (playerDictionary.ContainsKey(id))
                {
                    lock (Program.lockCachePacket) cache(playerDictionary[id]).update(m);
                    return;
                }
            }
            // An unknown id is handled outside the player lock: a client asks for server info
            // again, and the server ignores the packet.
            requestServerInfo();
        }

        /// <summary>
        /// The id is an index into vehicles; a negative index or one past the end asks for server
        /// info, as with players.
        /// </summary>
        private void cacheVehiclePacket(MooMessage m, int id, Func<Vehicle, Packets.InstancePacket> cache)
        {
            lock (vehicles)
            {
                if (id >= 0 && id < vehicles.Count)
                {
                    lock (Program.lockCachePacket) cache((Vehicle)vehicles[id]).update(m);
                    return;
                }
            }
            requestServerInfo();
        }

        /// <summary>
        /// A client that is still connecting, or hears of an entity it does not know, asks the host
        /// for its state, at most once a second.
        /// </summary>
        private void requestServerInfo()
        {
            // Never sent by the server, and a client sends at most one request per second by
            // wall-clock time.
            if (!boolIsServer && DateTime.Now.Subtract(lastServerInfoRequest).TotalMilliseconds >= 1000)
            {
                lastServerInfoRequest = DateTime.Now;
                broadcastLocked(Packets.requestServerInfo.Encode);
            }
        }

        /// <summary>
        /// One logic step: every entity, then (on the server) the bots and round rules, then the
        /// network sends.
        /// </summary>
        public void UpdateLogic(GameTime gameTime)
        {
            // Elapsed time in seconds; the send functions below are given milliseconds.
            double elapsed = gameTime.ElapsedGameTime.TotalSeconds;
            List<Player> players;
            lock (Program.lockPlayers)
            {
                // This snapshot is what the round rules receive, though updateServerRules rebuilds
                // it after changing the roster.
                players = new List<Player>(playerDictionary.Values);
                foreach (Player player in players)
                {
                    // Players and vehicles update under their locks, so listener packets bound for
                    // their caches wait until the step ends.
                    player.Update(elapsed);
                }
                lock (vehicles)
                {
                    foreach (Vehicle vehicle in vehicles)
                    {
                        vehicle.Update(elapsed);
                    }
                }
            }
            Pickup.UpdateAll(elapsed);
            MooHazard.UpdateAll(elapsed);
            MooEffect.Update(elapsed);
            Main.snippy.Update(elapsed);
            lock (messages)
            {
                foreach (GameMessage message in messages)
                {
                    message.age += elapsed;
                }
                // Removal comes after aging, so a message whose age is exactly messageLifetime
                // lasts one more step.
                messages.RemoveAll(message => message.age > messageLifetime);
            }
            // The countdown stops once it reaches zero or below and may overshoot zero by one
            // step.
            if (boolTimerStarted && delayNewRound > 0)
            {
                delayNewRound -= elapsed;
            }

            if (Main.currentGameState == Main.MooGameState.inGameDecided)
            {
                // A client detects the state change here and runs cheevos once, on the first
                // decided step.
                if (!boolRoundDecided && !boolIsServer)
                {
                    MooSettings.Cheevo.updateCheevos();
                }
                boolRoundDecided = true;
                // Both sides count delayNewGame down for the countdown display, but only the
                // server returns the match to inGame.
                delayNewGame -= elapsed;
                if (boolIsServer && delayNewGame <= 0)
                {
                    Main.currentGameState = Main.MooGameState.inGame;
                    broadcastLocked(Packets.serverState.Encode);
                    // Forces a full scene broadcast, so clients receive the new state together
                    // with everything else.
                    elapsedSceneUpdateMS = MooSettings.delaySceneRefresh;
                }
            }

            if (boolIsServer)
            {
                updateServerRules(players);
                sendServerUpdates(gameTime.ElapsedGameTime.TotalMilliseconds);
            }
            else
            {
                sendClientUpdates(gameTime.ElapsedGameTime.TotalMilliseconds);
            }
        }

        private void updateServerRules(List<Player> players)
        {
            lock (Program.lockPlayers)
            {
                bool boolChanged = false;
                // Fills the match with bots up to the minimum number of players.
                while (playerDictionary.Count < MooSettings.numMinimumPlayers)
                {
                    int id = 0;
                    while (playerDictionary.ContainsKey(id)) id++;
                    BotPlayer.DifficultyTypes skill = MooSettings.botSkill;
                    if (skill == BotPlayer.DifficultyTypes.Random)
                    {
                        // Next returns a number below the value of Random, so the skill is one of
                        // the values numbered below Random.
                        skill = (BotPlayer.DifficultyTypes)Main.randomizer.Next((int)BotPlayer.DifficultyTypes.Random);
                    }
                    playerDictionary.Add(id, new BotPlayer(id, "Bot " + (id + 1), 0, skill));
                    boolChanged = true;
                }
                // Removes one bot per pass while there are more players than the minimum.
                while (playerDictionary.Count > MooSettings.numMinimumPlayers)
                {
                    Player bot = null;
                    foreach (Player player in playerDictionary.Values)
                    {
                        // The last bot found while enumerating is the one removed.
                        if (player.playerType == MooSettings.PlayerTypes.Bot) bot = player;
                    }
                    // With no bots left, the loop stops even if humans alone exceed the minimum.
                    if (bot == null) break;
                    lock (vehicles)
                    {
                        foreach (Vehicle vehicle in vehicles)
                        {
                            // The bot leaves any vehicle it occupies before removal.
                            if (vehicle.occupierPlayerID == bot.playerID) vehicle.Eject();
                        }
                    }
                    playerDictionary.Remove(bot.playerID);
                    boolChanged = true;
                }
                // Rebuilds the list, so assignTeams and roundResult see the current roster; teams
                // are checked on every step.
                players = new List<Player>(playerDictionary.Values);
                assignTeams(players);
                if (boolChanged)
                {
                    // A roster change forces a full scene broadcast.
                    elapsedSceneUpdateMS = MooSettings.delaySceneRefresh;
                }
            }

            if (Main.currentGameState == Main.MooGameState.inGame)
            {
                // The Hippietitis countdown starts on the first inGame step after Reset cleared
                // the timer, counting roundTime down in seconds.
                if (gameType == MooSettings.GameTypes.Hippietitis && !boolTimerStarted)
                {
                    boolTimerStarted = true;
                    delayNewRound = MooSettings.roundTime;
                }
                // Rounds are judged only in inGame, so a round that is already decided is not
                // ended again.
                string result = roundResult(players);
                if (result != null)
                {
                    endRound(result, players);
                }
            }
        }

        private void sendServerUpdates(double elapsedMS)
        {
            // Both timers advance on every call; they trigger independently.
            elapsedServerUpdateMS += elapsedMS;
            elapsedSceneUpdateMS += elapsedMS;
            lock (Program.lockPlayers)
            {
                lock (Program.lockWritePackets)
                {
                    // Changed positions and flagged statuses go out once loopRefreshThreshold
                    // milliseconds have gathered.
                    if (elapsedServerUpdateMS >= loopRefreshThreshold)
                    {
                        elapsedServerUpdateMS = 0;
                        foreach (Player player in playerDictionary.Values)
                        {
                            // The server does not rebroadcast positions for remote humans.
                            if (player.playerType != MooSettings.PlayerTypes.RemoteHuman && player.boolPositionChangedSinceUpdate())
                                broadcastPacket(Packets.playerPosition.Encode(player.playerID), MooSettings.channelPlayerPosition);
                            if (player.boolStatusChangedSinceUpdate)
                            {
                                broadcastPacket(Packets.playerStatus.Encode(player.playerID), MooSettings.channelPlayerStatus);
                                // The flag is cleared only after sending, so each change goes out
                                // once.
                                player.boolStatusChangedSinceUpdate = false;
                            }
                        }
                        // The loop index is the vehicle id that receivers use.
                        for (int i = 0; i < vehicles.Count; i++)
                        {
                            Vehicle vehicle = (Vehicle)vehicles[i];
                            if (vehicle.boolPositionChangedSinceUpdate())
                                broadcastPacket(Packets.vehiclePosition.Encode(i), MooSettings.channelVehiclePosition);
                            if (vehicle.boolStatusChangedSinceUpdate)
                            {
                                broadcastPacket(Packets.vehicleStatus.Encode(i), MooSettings.channelVehicleStatus);
                                vehicle.boolStatusChangedSinceUpdate = false;
                            }
                        }
                    }
                    // The full scene goes out every delaySceneRefresh milliseconds, or at once
                    // when elapsedSceneUpdateMS has been set to that value elsewhere.
                    if (elapsedSceneUpdateMS >= MooSettings.delaySceneRefresh)
                    {
                        elapsedSceneUpdateMS = 0;
                        broadcastPacket(Packets.serverInfo.Encode(), MooSettings.channelGeneral);
                        broadcastPacket(Packets.playerInfo.Encode(), MooSettings.channelPlayerInfo);
                        broadcastPacket(Packets.serverState.Encode(), MooSettings.channelGeneral);
                        // One score packet for every Team slot, including teams that are not
                        // playing.
                        for (int team = 0; team < teamScore.Length; team++)
                        {
                            broadcastPacket(Packets.teamScore.Encode(team), MooSettings.channelGeneral);
                        }
                        Pickup.sendAllPickups();
                        MooHazard.sendAllHazards();
                        foreach (Player player in playerDictionary.Values)
                        {
                            broadcastPacket(Packets.playerStatus.Encode(player.playerID), MooSettings.channelPlayerStatus);
                        }
                        for (int i = 0; i < vehicles.Count; i++)
                        {
                            broadcastPacket(Packets.vehicleStatus.Encode(i), MooSettings.channelVehicleStatus);
                        }
                    }
                }
            }
        }

        private void sendClientUpdates(double elapsedMS)
        {
            elapsedClientSendMS += elapsedMS;
            // Sends no more often than every delayPositionSend milliseconds; leftover time is
            // discarded when the timer resets.
            if (elapsedClientSendMS < MooSettings.delayPositionSend)
            {
                return;
            }
            elapsedClientSendMS = 0;
            lock (Program.lockPlayers)
            {
                lock (Program.lockWritePackets)
                {
                    foreach (Player player in playerDictionary.Values)
                    {
                        // The non-short-circuit | runs the position check even when the controls
                        // changed.
                        if (player.playerType == MooSettings.PlayerTypes.LocalHuman && (player.boolPositionChangedSinceUpdate() | player.boolControlsChangedSinceUpdate))
                        {
                            player.boolControlsChangedSinceUpdate = false;
                            broadcastPacket(Packets.playerPosition.Encode(player.playerID), MooSettings.channelPlayerPosition);
                        }
                    }
                    for (int i = 0; i < vehicles.Count; i++)
                    {
                        // A vehicle driven by a local human is sent every period whether it moved
                        // or not; an occupier id missing from the dictionary is skipped.
                        int driver = ((Vehicle)vehicles[i]).occupierPlayerID;
                        if (playerDictionary.ContainsKey(driver) && playerDictionary[driver].playerType == MooSettings.PlayerTypes.LocalHuman)
                        {
                            broadcastPacket(Packets.vehiclePosition.Encode(i), MooSettings.channelVehiclePosition);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws each local player's view in its part of the screen, then the messages,
        /// scoreboard, round result, timers and debug lines over the whole screen. The batch is
        /// begun on entry and on return.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, GraphicsDeviceManager graphics)
        {
            double elapsed = gameTime.ElapsedGameTime.TotalSeconds;
            Viewport fullView = graphics.GraphicsDevice.Viewport;
            float scale = MooSettings.DisplayMultiplierReverse;
            List<LocalPlayer> locals = new List<LocalPlayer>();
            lock (Program.lockPlayers)
            {
                foreach (MooProfile profile in MooSettings.MooProfiles)
                {
                    // Collects only profiles whose player is in the match and is a LocalPlayer.
                    if (profile.localPlayerID >= 0 && playerDictionary.ContainsKey(profile.localPlayerID) && playerDictionary[profile.localPlayerID] is LocalPlayer)
                        locals.Add((LocalPlayer)playerDictionary[profile.localPlayerID]);
                }
            }
            // With no local player or no level, only the waiting text is drawn, and the batch
            // stays begun.
            if (locals.Count == 0 || currentLevel == null)
            {
                drawShadowed(spriteBatch, Main.fontMediumBold, "Waiting for the host...", new Vector2(fullView.Width / 2 - 150, fullView.Height / 2), Color.White, scale);
                return;
            }

            // One player uses the whole screen, two split it into top and bottom halves, and three
            // or four use quadrants; for i = 2 that is X at the left and Y in the lower half.
            for (int i = 0; i < locals.Count; i++)
            {
                Viewport view = fullView;
                if (locals.Count == 2)
                {
                    view.Height = fullView.Height / 2;
                    view.Y = fullView.Y + i * view.Height;
                }
                else if (locals.Count > 2)
                {
                    view.Width = fullView.Width / 2;
                    view.Height = fullView.Height / 2;
                    view.X = fullView.X + (i % 2) * view.Width;
                    view.Y = fullView.Y + (i / 2) * view.Height;
                }
                // The batch ends before the viewport changes, so everything drawn so far goes to
                // the previous view.
                spriteBatch.End();
                graphics.GraphicsDevice.Viewport = view;
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                Main.viewTitleSafeAreaLocal = Main.MooConsoleSettings.getTitleSafe(spriteBatch);
                locals[i].drawPerspective(spriteBatch, elapsed);
            }
            // The full viewport is restored before the overlays are drawn.
            spriteBatch.End();
            graphics.GraphicsDevice.Viewport = fullView;
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            Rectangle safe = Main.viewTitleSafeArea;

            List<Player> players;
            lock (Program.lockPlayers)
            {
                players = new List<Player>(playerDictionary.Values);
            }
            // Sorted by score, highest first, for the scoreboard; roundResult below sees the same
            // order.
            players.Sort((a, b) => b.score.CompareTo(a.score));
            float line = Main.fontSmall.LineSpacing * scale;

            if (MooSettings.boolShowMessages)
            {
                List<GameMessage> shown = currentMessages;
                // Messages stack upward from the bottom of the safe area, leaving room for four
                // lines below the last one.
                float y = safe.Bottom - line * (shown.Count + 4);
                foreach (GameMessage message in shown)
                {
                    Color color = message.type == GameMessage.MessageType.Obituary ? Color.OrangeRed : (message.type == GameMessage.MessageType.ChatMessage ? Color.LightBlue : Color.White);
                    drawShadowed(spriteBatch, Main.fontSmall, message.text, new Vector2(safe.Left, y), color, scale);
                    y += line;
                }
            }

            if (MooSettings.boolShowScores || Main.currentGameState == Main.MooGameState.inGameDecided)
            {
                float x = safe.Right - 520 * scale;
                float y = safe.Top + 200 * scale;
                // A translucent black backing sized for the header and all the players, plus a
                // 4-pixel margin.
                spriteBatch.Draw(Main.texturePixel, new Rectangle((int)x - 4, (int)y - 4, (int)(520 * scale), (int)(line * (players.Count + 3)) + 8), new Color(0, 0, 0, 150));
                if (gameType == MooSettings.GameTypes.Team_Deathmatch)
                {
                    drawShadowed(spriteBatch, Main.fontSmallBold, String.Format("{0}: {1}   {2}: {3}", MooSettings.teamOne.ToString().Replace('_', ' '), teamScore[(int)MooSettings.teamOne], MooSettings.teamTwo.ToString().Replace('_', ' '), teamScore[(int)MooSettings.teamTwo]), new Vector2(x, y), Color.White, scale);
                }
                else
                {
                    drawShadowed(spriteBatch, Main.fontSmallBold, gameType.ToString().Replace('_', ' '), new Vector2(x, y), Color.White, scale);
                }
                y += line * 1.5f;
                foreach (Player player in players)
                {
                    // Profiles load lazily, the first time a player is shown.
                    if (!player.boolProfileLoaded())
                    {
                        player.loadProfile();
                    }
                    spriteBatch.Draw(player.gamerPicture, new Rectangle((int)x, (int)y, (int)line, (int)line), Color.White);
                    // The host's name is prefixed with "* ".
                    string name = (player.isHost ? "* " : "") + player.name;
                    drawShadowed(spriteBatch, Main.fontSmall, name, new Vector2(x + line * 1.2f, y), player.color, scale);
                    drawShadowed(spriteBatch, Main.fontSmall, player.score.ToString(), new Vector2(x + 330 * scale, y), player.color, scale);
                    drawShadowed(spriteBatch, Main.fontSmall, ((int)player.ping).ToString() + " ms", new Vector2(x + 420 * scale, y), Color.Gray, scale);
                    y += line;
                }
            }

            if (Main.currentGameState == Main.MooGameState.inGameDecided)
            {
                // The result is worked out again for display, and "Round over" covers a null
                // result.
                string result = roundResult(players) ?? "Round over";
                // Rounded up, so 2.3 seconds shows as 3 and negative values show as 0.
                string countdown = String.Format("Next round in {0}", Math.Max(0, (int)Math.Ceiling(delayNewGame)));
                Vector2 size = Main.fontLargeBold.MeasureString(result) * scale;
                drawShadowed(spriteBatch, Main.fontLargeBold, result, new Vector2(fullView.Width / 2 - size.X / 2, safe.Top + 60 * scale), Color.Gold, scale);
                // The countdown is aligned with the left edge of the result text, just below it.
                drawShadowed(spriteBatch, Main.fontMediumBold, countdown, new Vector2(fullView.Width / 2 - size.X / 2, safe.Top + 60 * scale + size.Y), Color.White, scale);
            }

            if (gameType == MooSettings.GameTypes.Hippietitis && boolTimerStarted)
            {
                // Rounded up and shown as minutes and seconds: 125.2 seconds becomes 126, shown as
                // "2:06".
                int seconds = Math.Max(0, (int)Math.Ceiling(delayNewRound));
                drawShadowed(spriteBatch, Main.fontMediumBold, String.Format("Hippies: {0}:{1:00}", seconds / 60, seconds % 60), new Vector2(fullView.Width / 2 - 100 * scale, safe.Top), Color.Lime, scale);
            }

            Main.snippy.Draw(spriteBatch, elapsed);

            if (boolDebugInfo)
            {
                string debug = String.Format("{0}\nOnline: {1}\nDraw: {2:0.0} ms  Receive gap: {3:0.0} ms  Heartbeat: {4:0.0} ms", networkStatus, statusOnlineVisibility, costDrawTime.value, receiveThreadElapsed.value, costHeartbeatRun.value);
                drawShadowed(spriteBatch, Main.fontSmall, debug, new Vector2(safe.Left, safe.Top + 150 * scale), Color.Yellow, scale);
            }
        }

        private static void drawShadowed(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 position, Color color, float scale)
        {
            // A black copy offset one pixel right and down is drawn first, so the coloured text is
            // drawn over it.
            spriteBatch.DrawString(font, text, position + Vector2.One, Color.Black, 0, Vector2.Zero, scale, SpriteEffects.None, 1);
            spriteBatch.DrawString(font, text, position, color, 0, Vector2.Zero, scale, SpriteEffects.None, 1);
        }
    }
}
