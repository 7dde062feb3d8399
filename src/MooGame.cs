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
    /// Base of MooGameServer and MooGameClient: runs the match, draws it and ends each round.
    /// </summary>
    public abstract class MooGame
    {
        public class GameMessage
        {
            public enum MessageType { Status, ChatMessage, Obituary };
            public MessageType type;
            public string text;
            public double age;
        }

        public class Timing
        {
            public double value;
        }

        public static Dictionary<int, Player> playerDictionary = new Dictionary<int, Player>();
        public static Dictionary<int, Player> playerShadowDictionary = new Dictionary<int, Player>();
        public static ArrayList vehicles = new ArrayList();
        public static MooSession theMooSession;
        public static bool boolDebugInfo = false;
        public static string networkStatus = "";
        public static string statusOnlineVisibility = "";
        public static double elapsedServerUpdateMS = 0;
        public static double loopRefreshThreshold = 0;

        public bool boolIsServer, boolClientPrediction, boolTimerStarted;
        public double delayNewRound, delayNewGame, elapsedSceneUpdateMS;
        public MooSettings.GameTypes gameType;
        public Level currentLevel;
        public int playerIndex, numberOfLocalPlayers;
        public int[] teamScore = new int[Enum.GetValues(typeof(MooSettings.Team)).Length];
        public Timing costDrawTime = new Timing(), receiveThreadElapsed = new Timing(), costHeartbeatRun = new Timing();

        protected Thread theThread, threadShadow, theListenThread;
        protected volatile bool boolStopping = false;

        /// <summary>
        /// Asks the listener and shadow loops to end and waits briefly for them, skipping the
        /// calling thread; the session can then be shut down safely.
        /// </summary>
        protected void stopThreads()
        {
            boolStopping = true;
            foreach (Thread t in new Thread[] { theThread, theListenThread, threadShadow })
            {
                if (t != null && t != Thread.CurrentThread && t.IsAlive)
                {
                    t.Join(1000);
                }
            }
        }

        public static Color teamColor(MooSettings.Team team) { return Color.White; }
        public static void WriteInGameConsole(GameMessage.MessageType type, string text) { }
        public string getLevel() { return ""; }
        public void RunThreadShadow() { }
        public abstract void broadcastPacket(MooMessage thePacket, NetworkObject.MooChannel tempChannel = NetworkObject.MooChannel.Unreliable);
        public abstract void killThread(string reason);
        public virtual void sendPacketToClient(MooMessage thePacket, MooMessage senderMSG, NetworkObject.MooChannel tempChannel) { }
        public void handlePacket(MooMessage m) { }
        public void Reset() { }
        public void UpdateLogic(GameTime gameTime) { }
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, GraphicsDeviceManager graphics) { }
    }
}
