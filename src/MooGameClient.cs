/*
 * Runs the client side of a networked match: a constructor opens a MooSession as a client and
 * starts a listener thread that pumps Heartbeat and ReadMessage, plus a shadow thread. Outgoing
 * packets go through broadcastPacket under Program.lockNetworkObject. sendHandshake asks for a
 * player id for each local profile that has a controller but no id yet, and killThread saves
 * settings and, for recognised reasons, stops the threads and shuts the session down.
 */
using System;
using System.Net.Sockets;
using Microsoft.Xna.Framework;
using System.Threading;
using MooXna.MooNet;

namespace MooXna
{
    public class MooGameClient : MooGame
    {
		public TimeSpan threadTotalTimeChange;
    	public double elapsedControlSeconds;
        public System.DateTime lastUpdatedControls = System.DateTime.Now;

        /// <summary>
        /// Takes an index into ServerElement.elementList, and a negative index keeps
        /// MooSettings.gameAddress; the chosen address only feeds the debug message, since
        /// MooClient receives the index as text. On any exception the player sees an error popup
        /// and is sent back to the menu.
        /// </summary>
        public MooGameClient(int connectID)
		{
			boolIsServer = false;
			Program.debugMessage = "Starting the client";

            try
            {
                string theServerAddy = MooSettings.gameAddress;
                if (connectID >= 0)
                {
                    theServerAddy = ((ServerElement)ServerElement.elementList[connectID]).serverName;
                }
                Program.debugMessage = "Trying to connect to:" + theServerAddy;
                
                
                theMooSession = new MooSession();
                theMooSession.MooClient(connectID.ToString());

                // The listener starts only after the session exists, since its loop calls
                // Heartbeat on theMooSession right away.
                theThread = new Thread(new ThreadStart(this.RunClientListener));
                theThread.Name = "Main Client Thread";
                theThread.Start();

                threadShadow = new Thread(new ThreadStart(this.RunThreadShadow));
                threadShadow.Name = "Shadow Thread";
                threadShadow.Start();
            }
            catch (Exception ex)
            {
                Main.MooMenu.popError("Unable to connect to session.\n The game may be full.", false, false);
                Program.debugMessage = "Conn refused: " + ex.ToString();
                Main.currentGameState = Main.MooGameState.gameMenu;

                // theThread may still be null here; killThread skips it.
                killThread("Refused");
            }
		}

        /// <summary>
        /// Works like the int constructor, but passes connectID to MooClient as given and never
        /// looks up a server list entry.
        /// </summary>
        public MooGameClient(string connectID)
        {
            boolIsServer = false;
            Program.debugMessage = "Starting the client";

            try
            {
                string theServerAddy = MooSettings.gameAddress;

                Program.debugMessage = "Trying to connect to:" + theServerAddy;


                theMooSession = new MooSession();
                theMooSession.MooClient(connectID);

                theThread = new Thread(new ThreadStart(this.RunClientListener));
                theThread.Name = "Main Client Thread";
                theThread.Start();

                threadShadow = new Thread(new ThreadStart(this.RunThreadShadow));
                threadShadow.Name = "Shadow Thread";
                threadShadow.Start();
            }
            catch (Exception ex)
            {
                Main.MooMenu.popError("Unable to connect to session.\n The game may be full.", false, false);
                Program.debugMessage = "Conn refused: " + ex.ToString();
                Main.currentGameState = Main.MooGameState.gameMenu;

                killThread("Refused");
            }
        }

        /// <summary>
        /// Program.boolLockNetworkObject is set true just for the duration of Broadcast, inside the
        /// same lock.
        /// </summary>
        public override void broadcastPacket(MooMessage thePacket, NetworkObject.MooChannel tempChannel)
        {
            lock (Program.lockNetworkObject)
            {
                Program.boolLockNetworkObject = true;
                theMooSession.Broadcast(thePacket, tempChannel);
                Program.boolLockNetworkObject = false;
            }
        }
		
		/// <summary>
		/// Settings are saved for every reason, but threads stop and the session shuts down only
		/// for Intentional, Force, Refused or Ended; any other reason only logs. Exceptions from
		/// Shutdown are caught and dropped.
		/// </summary>
		public override void killThread(string reason)
		{
            MooSettings.save();
			Program.debugMessage = "CLIENT - Killing thread - REASON: " + reason;
			if (reason == "Intentional" || reason == "Force" || reason == "Refused" || reason == "Ended")
		    {
                stopThreads();
                try
                {
                    theMooSession.Shutdown(reason);
                }
                catch (Exception e)
                {
                    e.ToString();
                }
			}
		}

        public void RunClientListener()
		{
			// connected is never cleared in this method, so the loop ends when the game state
			// leaves the in-game and lobby set, when boolStopping is set, or when Heartbeat throws.
			bool connected = true;
			Program.debugMessage = "Initialized Client Listener Thread";
			
            DateTime timeStart, timeEnd, timeCurrent;
			timeStart = System.DateTime.Now;
			timeEnd = System.DateTime.Now;
			
            while (boolInGameState && connected != false && !boolStopping)
            {
                timeCurrent = System.DateTime.Now;
                theMooSession.Heartbeat();
                if (theMooSession.ReadMessage())
                {
                    // receiveThreadElapsed gets the milliseconds between successive successful
                    // reads, and the first value counts from the start of the loop: reads at 40 ms
                    // and 70 ms after start give 40, then 30.
                    timeStart = timeEnd;
                    timeEnd = System.DateTime.Now;
                    receiveThreadElapsed.value = timeEnd.Subtract(timeStart).TotalMilliseconds;
                }
                // costHeartbeatRun measures one pass of Heartbeat plus ReadMessage, not including
                // the 1 ms sleep.
                costHeartbeatRun.value = System.DateTime.Now.Subtract(timeCurrent).TotalMilliseconds;
                Thread.Sleep(1);
			}
            Program.debugMessage = "Ended Client Listener Thread";
		}
        

        /// <summary>
        /// Checks the four local profiles; each with a controller and localPlayerID still -1 sends
        /// handshakeInit carrying its profile index on the unreliable channel. Profiles that
        /// already have an id are skipped, so another call asks only for the missing ones.
        /// </summary>
        public void sendHandshake()
        {
            for (int i = 0; i < 4; i++)
            {
                if (MooSettings.MooProfiles[i].MooControlIndex != MooSettings.ControllerOptions.None && MooSettings.MooProfiles[i].localPlayerID == -1)
                {
                    Main.theGame.broadcastPacket(Packets.handshakeInit.Encode(i), NetworkObject.MooChannel.Unreliable);
                    Program.debugMessage = string.Format("ServerInfo Acknowledged, sending Handshake for {0}", i);
                }
            }

        }
    }
}
