/*
 * Hosts a networked match. The constructor loads the level, registers a LocalPlayer for each
 * controlled profile and starts two threads; the main server thread creates and hosts the
 * MooSession, then starts a listener thread that pumps Heartbeat and ReadMessage. Sends go through
 * broadcastPacket and sendPacketToClient under Program.lockNetworkObject and are dropped while the
 * session is still null. killThread stops the loops, saves settings and shuts the session down.
 */
using System;
using System.Net.Sockets;
using Microsoft.Xna.Framework;
using System.Threading;
using MooXna.MooNet;
namespace MooXna
{
    public class MooGameServer : MooGame
    {
        /// <summary>
        /// One slot per allowed connection, sized from MooSettings.maxConnections when the server
        /// is created.
        /// </summary>
        public System.DateTime[] connectTimes = new DateTime[MooSettings.maxConnections];

        public MooGameServer()
		{
            boolIsServer = true;
            Program.debugMessage = "Starting Server";

            gameType = MooSettings.gameType;
            // getLevel must return text with a colon, e.g. a:b gives the Level arguments a and b;
            // without a colon the [1] index throws IndexOutOfRangeException.
            currentLevel = new Level(this.getLevel().Split(':')[0], this.getLevel().Split(':')[1]);
            nextPlayerID = 0;

            // Ids go in profile order to controlled profiles only, e.g. controllers on profiles 0
            // and 2 give ids 0 and 1 with PlayerIndex One and Three.
            for (int index = 0; index < 4; index++)
            {
                if (MooSettings.MooProfiles[index].MooControlIndex != MooSettings.ControllerOptions.None)
                {
                    // nextPlayerID++ is evaluated inside the argument list, after the dictionary
                    // key has already been read. The key and the player id therefore match, and
                    // the counter then moves past them.
                    playerDictionary.Add(nextPlayerID, new LocalPlayer(nextPlayerID++, (Microsoft.Xna.Framework.PlayerIndex)index));
                    numberOfLocalPlayers++;
                }
            }
            
            // The constructor returns before the session exists, since RunServer creates it on
            // this thread.
            theThread = new Thread(new ThreadStart(this.RunServer));
            theThread.Name = "Main Server Thread";
            theThread.Start();

            threadShadow = new Thread(new ThreadStart(this.RunThreadShadow));
            threadShadow.Name = "Shadow Thread";
            threadShadow.Start();
		}

		public override void broadcastPacket(MooMessage thePacket, NetworkObject.MooChannel tempChannel)
        {
            lock (Program.lockNetworkObject)
            {
                Program.boolLockNetworkObject = true;
                // theMooSession is null until RunServer has run on its own thread, so packets sent
                // before then are silently dropped.
                if (theMooSession != null)
                {
                    theMooSession.Broadcast(thePacket, tempChannel);
                }
                Program.boolLockNetworkObject = false;
            }
        }

        public override void sendPacketToClient(MooMessage thePacket, MooMessage senderMSG, NetworkObject.MooChannel tempChannel)
        {
            lock (Program.lockNetworkObject)
            {
                Program.boolLockNetworkObject = true;
                if (theMooSession != null)
                {
                    theMooSession.SendMessage(thePacket, senderMSG, tempChannel);
                }
                Program.boolLockNetworkObject = false;
            }
        }
		
		public override void killThread(string reason)
		{
			Program.debugMessage = "SERVER - Killing thread - REASON: " + reason;
			// The session is shut down only after the loops have stopped, so no loop still calls
			// Heartbeat or ReadMessage on it.
			stopThreads();
            
            MooSettings.save();

            try
            {
                theMooSession.Shutdown(reason);
            }
            catch (NullReferenceException ex)
            {
                ex.ToString();
            }
		}
        public void RunServerListen()
        {
            DateTime timeStart, timeEnd, timeCurrent;
            timeStart = System.DateTime.Now;
            timeEnd = System.DateTime.Now;

            // Heartbeat errors are logged and the loop goes on, while an exception from
            // ReadMessage ends the listener thread.
            while (boolInGameState && !boolStopping)
            {
                timeCurrent = System.DateTime.Now;
                try
                {
                    theMooSession.Heartbeat();
                }
                catch (Exception g) 
                {
                    Program.debugMessage = "Error on server heartbeat:\n" + g.ToString();
                }
                if (theMooSession.ReadMessage())
                {
                    timeStart = timeEnd;
                    timeEnd = System.DateTime.Now;
                    receiveThreadElapsed.value = timeEnd.Subtract(timeStart).TotalMilliseconds;
                }
                costHeartbeatRun.value = System.DateTime.Now.Subtract(timeCurrent).TotalMilliseconds;
                Thread.Sleep(1);
            }
        }

        public void pingLoop()
        {
            // The 10-second sleep means a stop can take up to that long to end this loop.
            while (boolInGameState && !boolStopping)
            {
                MooXna.MooNet.ServerList.ping();
                // Calls ServerList.ping every 10 seconds while a match or lobby state lasts; ping is
                // currently empty, so nothing is announced.
                Thread.Sleep(10000);
            }
        }

        /// <summary>
        /// Runs on the main server thread and returns once the listener has started, so that thread
        /// ends right after hosting.
        /// </summary>
        public void RunServer()
        {
            theMooSession = new MooSession();
            theMooSession.Host();
            
            theListenThread = new Thread(new ThreadStart(this.RunServerListen));
            theListenThread.Name = "Main Server listener";
            theListenThread.Start();
        }
    }
}
